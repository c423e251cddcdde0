/*
 * Integration tests for PayTM payment links, QR codes and EDC sales, all run against merchant
 * MID0001, whose key Setup posts first. Each flow creates a payment, checks that verification or
 * status reports it as not done, posts a "paid" marker for that link, order or sale with
 * StandIn.Post, and then checks it again as completed. Setup's key parameter lets one test sign
 * with a key the merchant record lacks, and every call must then reject it as a checksum failure.
 * The static import of PayTMIntegration lets GenerateLink, GenerateQRCode and VerifyPayment be
 * called without a class prefix.
 */
using System;
using Xunit;
using static Integration.PayTMIntegration;

namespace Integration.Tests
{
    public class PayTMTests
    {
        static IntegrationSetup Setup(string key = "merchant-key-1")
        {
            StandIn.Post("paytm/merchants/MID0001", @"{""key"":""merchant-key-1""}");
            return new IntegrationSetup { merchant_id = "MID0001", merchant_key = key, terminal_id = "TID01", is_production = false };
        }

        [Fact]
        public void GenerateLink_ThenVerifyPaymentAfterItIsPaid()
        {
            var setup = Setup();
            var link = GenerateLink(setup, new LinkGenerationInput { bill_id = "B-100", amount = 150.5, linkName = "Bill100", linkNotes = "", customer_name = "Asha", customer_mobile = "9876543210", customer_email = "" });

            Assert.Equal(IntegrationReturnCode.Ok, link.ReturnCode);
            // The created link is parsed from Message, not from JsonDataTable; JsonDataTable must
            // still contain the link id.
            var created = (create_link_response)IntegrationConvert.JsonToClass(typeof(create_link_response), link.Message);
            Assert.Equal(150.5, created.amount);
            // shortUrl must be the fixed short-link prefix followed by the link id.
            Assert.Equal("https://paytm.me/" + created.linkId, created.shortUrl);
            Assert.Contains(created.linkId, link.JsonDataTable);

            // The true flag is passed with a link id here, while the QR test below passes false
            // with an empty id; before payment the result is an Error starting with "Not
            // Completed".
            var unpaid = VerifyPayment(setup, "B-100", created.linkId, true, 150.5);
            Assert.Equal(IntegrationReturnCode.Error, unpaid.ReturnCode);
            Assert.StartsWith("Not Completed", unpaid.Message);

            // Marks this link as paid, so the next verification of the same bill and link succeeds
            // with a transaction id and the full amount.
            StandIn.Post("paytm/links/" + created.linkId + "/paid", "{}");
            var paid = VerifyPayment(setup, "B-100", created.linkId, true, 150.5);
            Assert.Equal(IntegrationReturnCode.Ok, paid.ReturnCode);
            var verified = (VerifyPayment_response)IntegrationConvert.JsonToClass(typeof(VerifyPayment_response), paid.Message);
            Assert.False(string.IsNullOrEmpty(verified.txn_id));
            Assert.Equal(150.5, verified.amount);

            // Switching to production must not change the result for the link that is already
            // paid.
            setup.is_production = true;
            Assert.Equal(IntegrationReturnCode.Ok, VerifyPayment(setup, "B-100", created.linkId, true, 150.5).ReturnCode);
        }

        [Fact]
        public void GenerateQRCode_ThenVerifyPaymentAfterItIsPaid()
        {
            var setup = Setup();
            // bill_id starts empty; GenerateQRCode fills it with a GUID, which is parsed below and
            // then used as the order id.
            var info = new QRCodeGenerationInput { bill_id = "", amount = 99, displayName = "Counter 1" };
            var qr = GenerateQRCode(setup, info);

            Assert.Equal(IntegrationReturnCode.Ok, qr.ReturnCode);
            Guid orderId;
            Assert.True(Guid.TryParse(info.bill_id, out orderId));
            var created = (create_qrcode_response)IntegrationConvert.JsonToClass(typeof(create_qrcode_response), qr.Message);
            // qrData embeds the order id after "tr=".
            Assert.Contains("tr=" + info.bill_id, created.qrData);
            Assert.False(string.IsNullOrEmpty(created.qrCodeId));

            var unpaid = VerifyPayment(setup, info.bill_id, "", false, 99);
            Assert.Equal(IntegrationReturnCode.Error, unpaid.ReturnCode);
            Assert.StartsWith("Not Completed : Message from PayTM : ", unpaid.Message);

            // The paid marker is keyed by the generated order id, not by a link id.
            StandIn.Post("paytm/orders/" + info.bill_id + "/paid", "{}");
            var paid = VerifyPayment(setup, info.bill_id, "", false, 99);
            Assert.Equal(IntegrationReturnCode.Ok, paid.ReturnCode);
            Assert.Equal(99, ((VerifyPayment_response)IntegrationConvert.JsonToClass(typeof(VerifyPayment_response), paid.Message)).amount);
        }

        [Fact]
        public void WrongMerchantKeyIsRefused()
        {
            var setup = Setup("another-key");

            // Both generators return the checksum message with a colon, while the EDC sale below
            // reports its own message without one.
            var link = GenerateLink(setup, new LinkGenerationInput { bill_id = "B-1", amount = 10, linkName = "B1", customer_mobile = "", customer_email = "" });
            Assert.Equal(IntegrationReturnCode.Error, link.ReturnCode);
            Assert.Equal("Error: Checksum provided is invalid", link.Message);

            var qr = GenerateQRCode(setup, new QRCodeGenerationInput { bill_id = "Q-1", amount = 10, displayName = "C" });
            Assert.Equal("Error: Checksum provided is invalid", qr.Message);

            var sale = PayTM_EDC_Integration.SendSalesInfo(new PayTM_EDC_Integration.SalesRequestInfo { merchantTransactionId = "T-0", transactionAmount = "5", transactionDateTime = "2024-01-01 10:00:00" }, setup);
            Assert.Equal(IntegrationReturnCode.Error, sale.ReturnCode);
            Assert.Equal("Error Checksum validation failed", sale.Message);
        }

        [Fact]
        public void EdcSale_StaysPendingUntilPaid()
        {
            var setup = Setup();
            // The ticks make the merchant transaction id unique per run, so a paid marker from an
            // earlier run cannot affect the pending check.
            string id = "EDC-" + DateTime.Now.Ticks;
            var info = new PayTM_EDC_Integration.SalesRequestInfo { merchantTransactionId = id, merchantReferenceNo = "INV-9", transactionAmount = "12.50", transactionDateTime = "2024-01-01 10:00:00" };
            var sale = PayTM_EDC_Integration.SendSalesInfo(info, setup);

            Assert.Equal(IntegrationReturnCode.Ok, sale.ReturnCode);
            // The input amount string is still "12.50" after the call.
            Assert.Equal("12.50", info.transactionAmount);
            var accepted = (PayTM_EDC_Integration.SalesResponseInfo)IntegrationConvert.JsonToClass(typeof(PayTM_EDC_Integration.SalesResponseInfo), sale.JsonDataTable);
            // An accepted sale has resultCode A and a paytmTid equal to the setup's terminal_id.
            Assert.Equal("A", accepted.resultInfo.resultCode);
            Assert.Equal("TID01", accepted.paytmTid);

            var status = new PayTM_EDC_Integration.StatusInfo { merchantTransactionId = id };
            var pending = PayTM_EDC_Integration.GetStatus(status, setup);
            // Before the paid marker, the status lookup is an Error saying the transaction is
            // pending.
            Assert.Equal(IntegrationReturnCode.Error, pending.ReturnCode);
            Assert.Equal("Error Transaction is pending", pending.Message);

            StandIn.Post("paytm/sales/" + id + "/paid", "{}");
            var done = PayTM_EDC_Integration.GetStatus(status, setup);
            Assert.Equal(IntegrationReturnCode.Ok, done.ReturnCode);
            var body = (PayTM_EDC_Integration.StatusResponseInfo)IntegrationConvert.JsonToClass(typeof(PayTM_EDC_Integration.StatusResponseInfo), done.JsonDataTable);
            // The status body reports 1250, which is one hundred times the "12.50" sent, and
            // resultCode S once paid.
            Assert.Equal(1250, body.transactionAmount);
            Assert.Equal("S", body.resultInfo.resultCode);
        }
    }
}
