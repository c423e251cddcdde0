/*
 * Integration tests for the remaining service clients: CashFree payouts, currency conversion,
 * Google geocoding, Meltano ASN posting and several WhatsApp calls. Each test first posts the
 * credentials or data it needs with StandIn.Post, then calls the client, and where the sent
 * payload matters it reads that payload back with StandIn.Get. Many identifiers and messages
 * include a fresh GUID, so entries from other runs in shared logs can be told apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Integration.Tests
{
    public class CashFreeTests
    {
        /// <summary>
        /// Each call creates a new client id from the first eight hex digits of a GUID and seeds
        /// its secret and balance, so balances never carry over between tests.
        /// </summary>
        static CashFree.IntegrationSetup Client(decimal balance)
        {
            string id = "CF" + Guid.NewGuid().ToString("N").Substring(0, 8);
            StandIn.Post("cashfree/clients/" + id, @"{""client_secret"":""cf-secret"",""balance"":" + balance + "}");
            return new CashFree.IntegrationSetup { client_id = id, client_secret = "cf-secret" };
        }

        [Fact]
        public void BeneficiaryTransferWithdrawalAndBalance()
        {
            var setup = Client(10000);
            // The balance comes back as text with two decimals.
            Assert.Equal("10000.00", CashFree.GetBalance(setup).JsonDataTable);

            // The name contains non-ASCII letters; the beneficiary is later found by account
            // number and IFSC alone and must come back as BENE1.
            var added = CashFree.AddBeneficiery(new CashFree.AddBeneficieryInfo { beneId = "BENE1", name = "Zoë Café", email = "v@example.com", phone = "9000000000", bankAccount = "026291800001191", ifsc = "YESB0000262", address1 = "Road 1" }, setup);
            Assert.Equal(IntegrationReturnCode.Ok, added.ReturnCode);
            var found = CashFree.GetBeneficieryID("026291800001191", "YESB0000262", setup);
            Assert.Equal(IntegrationReturnCode.Ok, found.ReturnCode);
            Assert.Equal("BENE1", found.JsonDataTable);

            var transfer = CashFree.Transfer(new CashFree.TransferInfo { beneId = "BENE1", amount = 2500.5, transferId = "T1", transferMode = CashFree.TransferMode.banktransfer, remarks = "Bill 1" }, setup);
            Assert.Equal(IntegrationReturnCode.Ok, transfer.ReturnCode);
            dynamic data = IntegrationConvert.JsonToDynamicObject(transfer.JsonDataTable);
            // The transfer reply carries a utr starting with CF and a non-empty referenceId.
            Assert.StartsWith("CF", (string)data.utr);
            Assert.False(string.IsNullOrEmpty((string)data.referenceId));

            // 10000 minus the 2500.5 transfer and the 499.5 withdrawal leaves 7000, shown as
            // "7000.00".
            Assert.Equal(IntegrationReturnCode.Ok, CashFree.SelfWithdrawl("W1", 499.5, "to bank", setup).ReturnCode);
            Assert.Equal("7000.00", CashFree.GetBalance(setup).JsonDataTable);
        }

        [Fact]
        public void WrongSecretIsAnError()
        {
            var setup = Client(10);
            // The client record keeps cf-secret, so the wrong secret fails even on a read-only
            // balance call.
            setup.client_secret = "wrong";

            var ret = CashFree.GetBalance(setup);

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("Error: Invalid clientId and clientSecret combination", ret.Message);
        }
    }

    public class CurrencyAndGoogleTests
    {
        [Fact]
        public void GetCurrencyConversion_ReadsTheRate()
        {
            // Only USD to INR is seeded; equal currency codes return 1 without a seeded rate, and
            // so does an empty source code.
            StandIn.Post("currency/USD_INR", @"{""rate"":83.125}");

            Assert.Equal(83.125, CurrencyConv.GetCurrencyConversion("USD", "INR"));
            Assert.Equal(1, CurrencyConv.GetCurrencyConversion("INR", "INR"));
            Assert.Equal(1, CurrencyConv.GetCurrencyConversion("", "INR"));
        }

        [Fact]
        public void CoordinatesAndLocation()
        {
            StandIn.Post("google/places", @"{""pin"":""411001"",""lat"":18.5204,""lng"":73.8567,""formatted_address"":""Pune, Maharashtra 411001, India""}");

            var coordinates = GoogleIntegration.GetCoodinates("411001");
            Assert.Equal(IntegrationReturnCode.Ok, coordinates.ReturnCode);
            Assert.Equal(18.5204, IntegrationConvert.ToDouble(coordinates.JsonDataTable));
            Assert.Equal(73.8567, IntegrationConvert.ToDouble(coordinates.JsonDataTableExtn));

            // A pin with no seeded place is an Error whose message contains ZERO_RESULTS.
            var unknown = GoogleIntegration.GetCoodinates("999999");
            Assert.Equal(IntegrationReturnCode.Error, unknown.ReturnCode);
            Assert.Contains("ZERO_RESULTS", unknown.Message);

            // The two coordinate strings are close to, but not equal to, the seeded lng and lat,
            // in that order, and the seeded address is still returned.
            var location = GoogleIntegration.GetLocation("maps-key", "73.8570", "18.5200");
            Assert.Equal(IntegrationReturnCode.Ok, location.ReturnCode);
            Assert.Equal("Pune, Maharashtra 411001, India", location.JsonDataTable);
        }
    }

    public class MeltanoTests
    {
        [Fact]
        public void SaveASN_PostsTheLinesWithTheToken()
        {
            StandIn.Post("meltano/users/asn-user", @"{""password"":""asn-pass""}");
            // SlNo is an int here but must arrive as the string "1" in the posted payload.
            var lines = new List<MeltanoIntegration.ASNInfo> { new MeltanoIntegration.ASNInfo { PORefr = "PO-7", SlNo = 1, Qty = 4, Inv_No = "INV-7", Inv_Dt = "01/06/2024", Sup_Gstin = "27AAAAA0000A1Z5", TotItemVal = 472 } };

            // The arguments are the token URL, a source name, the ASN URL, the credentials, the
            // client code and the lines.
            var ret = MeltanoIntegration.SaveASN("https://meltano.example/api/token", "ERP", "https://meltano.example/api/asn", "asn-user", "asn-pass", "C01", lines);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // The log holds every ASN posted so far, so only its last entry, this call's post, is
            // checked.
            dynamic received = IntegrationConvert.JsonToDynamicObject(StandIn.Get("meltano/asn"));
            dynamic last = received[received.Count - 1];
            Assert.Equal("C01", (string)last.clientcode);
            Assert.Equal("1", (string)last.lines[0].SlNo);
            Assert.Equal("INV-7", (string)last.lines[0].Inv_No);

            // The same lines with a wrong password must fail at the token step.
            var refused = MeltanoIntegration.SaveASN("https://meltano.example/api/token", "ERP", "https://meltano.example/api/asn", "asn-user", "wrong", "C01", lines);
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            // With every text argument empty except the password, the error must name user_name.
            Assert.Equal("Invalid input: user_name", MeltanoIntegration.SaveASN("", "", "", "", "p", "", lines).Message);
        }
    }

    public class WhatsAppTests
    {
        [Fact]
        public void SendWhatsAppMessage_PostsPhonesAndGroupsSeparately()
        {
            // A temp file supplies the attachment, and a GUID in the message text picks this
            // test's posts out of the shared message log.
            string file = Path.Combine(Path.GetTempPath(), "wa-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "invoice text");
            string message = "Bill " + Guid.NewGuid().ToString("N");

            StandIn.Post("whatsapp/senders/u", @"{""password"":""p""}");
            // phone_no mixes two plain numbers and one id ending in @g.us.
            var info = new WhatsAppIntegration.RequestInfo { url = "https://wa.example/api/send", user_name = "u", password = "p", phone_no = "9000000001,120363@g.us,9000000002", message = message, attachment_paths = new List<string> { file } };

            Assert.Equal(IntegrationReturnCode.Ok, WhatsAppIntegration.SendWhatsAppMessage(info).ReturnCode);

            dynamic all = IntegrationConvert.JsonToDynamicObject(StandIn.Get("whatsapp/messages"));
            var mine = new List<dynamic>();
            foreach (dynamic m in all) if ((string)m.message == message) mine.Add(m);
            // The client splits the list into two posts: first the plain numbers, joined in their
            // order, under receiverMobileNo, then the group id under recipientIds with the file
            // content attached.
            Assert.Equal(2, mine.Count);
            Assert.Equal("9000000001,9000000002", (string)mine[0].receiverMobileNo);
            Assert.Equal("120363@g.us", (string)mine[1].recipientIds);
            Assert.Equal("invoice text", (string)mine[1].files[0].content);

            info.password = "wrong";
            Assert.Equal(IntegrationReturnCode.Error, WhatsAppIntegration.SendWhatsAppMessage(info).ReturnCode);
        }

        [Fact]
        public void ResellerCustomerLifecycle()
        {
            StandIn.Post("whatsapp/resellers/reseller1", @"{""password"":""r-pass""}");
            // A GUID-based customer name keeps the first registration from clashing with earlier
            // runs.
            string customer = "cust" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var register = new WhatsAppIntegration.WebRegisterInfo { username = "reseller1", password = "r-pass", customerUsername = customer, customerPassword = "c-pass", contactNumber = "9000000005", emailId = "c@example.com" };

            var created = WhatsAppIntegration.WebRegister(register);
            Assert.Equal(IntegrationReturnCode.Ok, created.ReturnCode);
            Assert.Equal(customer, (string)IntegrationConvert.JsonToDynamicObject(created.JsonDataTable).customerUsername);
            // Registering the same customer again fails with a message starting with User Already
            // exist.
            Assert.StartsWith("User Already exist", WhatsAppIntegration.WebRegister(register).Message);

            Assert.Equal(IntegrationReturnCode.Ok, WhatsAppIntegration.PurchasePlan(new WhatsAppIntegration.WebPurchasePlanInfo { username = "reseller1", password = "r-pass", customerUsername = customer, plan = "GOLD" }).ReturnCode);
            var linkage = WhatsAppIntegration.MobileLinkage(new WhatsAppIntegration.WebMobileLinkageInfo { username = "reseller1", password = "r-pass", customerUsername = customer, channelId = "CH1" });
            Assert.Equal(IntegrationReturnCode.Ok, linkage.ReturnCode);
            Assert.False(string.IsNullOrEmpty(linkage.JsonDataTable));
            // The status must show both the plan bought and the channel linked above, so it
            // depends on those two calls succeeding first.
            var status = WhatsAppIntegration.CheckStatus(new WhatsAppIntegration.WebCheckStatusInfo { username = "reseller1", password = "r-pass", customerUsername = customer });
            dynamic detail = IntegrationConvert.JsonToDynamicObject(status.JsonDataTable);
            Assert.Equal("GOLD", (string)detail.plan);
            Assert.Equal("CH1", (string)detail.channelId);
        }

        [Fact]
        public void MyOperator_SendsTheCampaignMessage()
        {
            var ret = WhatsAppIntegration.MyOperator(new WhatsAppIntegration.MyOperatorInfo { campaignName = "bills", destination = "919000000006", userName = "Shop", source = "erp" });

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.Equal("Message sent to 919000000006 for campaign bills", (string)IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable).message);

            // The same campaign without a destination is an Error.
            Assert.Equal(IntegrationReturnCode.Error, WhatsAppIntegration.MyOperator(new WhatsAppIntegration.MyOperatorInfo { campaignName = "bills", userName = "Shop", source = "erp" }).ReturnCode);
        }
    }
}
