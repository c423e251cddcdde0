using System;
using System.IO;
using Xunit;

namespace Integration.Tests
{
    public class ShopseTests
    {
        [Fact]
        public void GetOrderRequest_DecryptsTheTransaction()
        {
            // The merchant is registered under its API key with the same secret that the setup
            // below carries.
            StandIn.Post("shopse/merchants/x-key-1", @"{""client_secret_key"":""c2kszWKqUSSvS1QyxS==""}");
            string order = "SO-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The transaction is seeded with a consumer, a charge of 15999, a product and a
            // six-month EMI with HDFC. The order id is new on each run.
            StandIn.Post("shopse/transactions/" + order, @"{""consumer"":{""mobile"":""9000000007"",""consumerName"":""Neha"",""address"":{""city"":""Pune""}},""charge"":{""amount"":""15999""},""product"":{""name"":""Phone X"",""serialNumber"":""SN1""},""payment"":{""bankName"":""HDFC"",""emi"":""6""}}");
            var setup = new ShopseIntegration.IntegrationSetup { client_secret_key = "c2kszWKqUSSvS1QyxS==", x_api_key = "x-key-1" };

            // Console output is captured around the call so the test can check that the customer's
            // mobile number is never written there. Console.Out is put back right after the call.
            var console = new StringWriter();
            var output = Console.Out;
            Console.SetOut(console);
            var pending = ShopseIntegration.GetOrderRequest(setup, order);
            Console.SetOut(output);
            Assert.True(pending.ReturnCode == IntegrationReturnCode.Ok, pending.Message);
            Assert.DoesNotContain("9000000007", console.ToString());
            var first = (ShopseIntegration.RequestResponse)IntegrationConvert.JsonToClass(typeof(ShopseIntegration.RequestResponse), pending.JsonDataTable);
            Assert.Equal("PENDING", first.status);
            Assert.Equal("Neha", first.consumer.consumerName);
            Assert.Equal("15999", first.charge.amount);
            Assert.Equal("Phone X", first.product.name);
            Assert.Equal("HDFC", first.payment.bankName);

            StandIn.Post("shopse/transactions/" + order + "/paid", "{}");
            var paid = (ShopseIntegration.RequestResponse)IntegrationConvert.JsonToClass(typeof(ShopseIntegration.RequestResponse), ShopseIntegration.GetOrderRequest(setup, order).JsonDataTable);
            // After "/paid" is posted, the same lookup reports SUCCESS.
            Assert.Equal("SUCCESS", paid.status);

            setup.x_api_key = "wrong";
            // A wrong API key gives a Message starting with "Error: ".
            Assert.StartsWith("Error: ", ShopseIntegration.GetOrderRequest(setup, order).Message);
        }
    }

    public class PineLabTests
    {
        static PineLabIntegration.UploadBilledTransactionRequest Bill(string token) =>
            new PineLabIntegration.UploadBilledTransactionRequest { TransactionNumber = "B-" + Guid.NewGuid().ToString("N").Substring(0, 6), SequenceNumber = 1, AllowedPaymentMode = "1", MerchantStorePosCode = "POS1", Amount = 250000, UserID = "u1", MerchantID = 4321, SecurityToken = token, IMEI = "IMEI-9" };

        [Fact]
        public void UploadStatusAndCancel()
        {
            StandIn.Post("pinelabs/terminals/4321", @"{""security_token"":""plutus-token""}");
            var uploaded = PineLabIntegration.UploadBilledTransaction(PineLabIntegration.RequestMode.Normal, Bill("plutus-token"), false);
            Assert.Equal(IntegrationReturnCode.Ok, uploaded.ReturnCode);
            // The reply's PlutusTransactionReferenceID is the key for the status and cancel calls
            // below.
            int reference = ((PineLabIntegration.UploadBilledTransactionResponse)IntegrationConvert.JsonToClass(typeof(PineLabIntegration.UploadBilledTransactionResponse), uploaded.JsonDataTable)).PlutusTransactionReferenceID;
            var status = new PineLabIntegration.StatusInfoRequest { MerchantID = 4321, SecurityToken = "plutus-token", PlutusTransactionReferenceID = reference };

            var pending = PineLabIntegration.GetStatus(status, false);
            Assert.Equal(IntegrationReturnCode.Error, pending.ReturnCode);
            // A bill that is uploaded but not yet paid is reported as Error, with the status text
            // after "Error ".
            Assert.Equal("Error TXN UPLOADED", pending.Message);

            // Marking the bill paid supplies the terminal id and payment mode that the status
            // reply then carries.
            StandIn.Post("pinelabs/bills/" + reference + "/paid", @"{""tid"":""TID778"",""payment_mode"":""CARD""}");
            var paid = PineLabIntegration.GetStatus(status, false);
            Assert.Equal(IntegrationReturnCode.Ok, paid.ReturnCode);
            var read = (PineLabIntegration.StatusInfoResponse)IntegrationConvert.JsonToClass(typeof(PineLabIntegration.StatusInfoResponse), paid.JsonDataTable);
            Assert.Equal("TID778", read.BankTID);
            Assert.Equal("CARD", read.PaymentMode);
            // The amount comes back as uploaded, 250000.
            Assert.Equal(250000, read.Amount);

            // The second bill runs the upload, cancel and status calls with the last argument
            // true, while the first used false.
            var second = PineLabIntegration.UploadBilledTransaction(PineLabIntegration.RequestMode.Normal, Bill("plutus-token"), true);
            int secondReference = ((PineLabIntegration.UploadBilledTransactionResponse)IntegrationConvert.JsonToClass(typeof(PineLabIntegration.UploadBilledTransactionResponse), second.JsonDataTable)).PlutusTransactionReferenceID;
            Assert.Equal(IntegrationReturnCode.Ok, PineLabIntegration.CancelTransaction(new PineLabIntegration.CancelTransactionRequest { MerchantID = 4321, SecurityToken = "plutus-token", PlutusTransactionReferenceID = secondReference, Amount = 250000 }, true).ReturnCode);
            status.PlutusTransactionReferenceID = secondReference;
            // After a cancel, the status call returns the status text "TXN CANCELLED" after "Error
            // ".
            Assert.Equal("Error TXN CANCELLED", PineLabIntegration.GetStatus(status, true).Message);

            Assert.Equal("Error INVALID SECURITY TOKEN OR MERCHANT ID", PineLabIntegration.UploadBilledTransaction(PineLabIntegration.RequestMode.Normal, Bill("wrong"), false).Message);
        }
    }

    public class OneAssistTests
    {
        static OneAssistIntegration.UploadRequestInfo Request(string plan) => new OneAssistIntegration.UploadRequestInfo
        {
            customerInfo = new[] { new OneAssistIntegration.CustomerInfo { firstName = "Ravi", mobileNumber = "9000000008", emailId = "r@example.com", assetInfo = new[] { new OneAssistIntegration.AssetInfo { productCode = "MP01", assetMake = "Acme", assetModel = "A5", serialNo1 = "IMEI5", invoiceValue = 15000 } } } },
            addressInfo = new[] { new OneAssistIntegration.AddressInfo { addrType = "PER", addrLine1 = "Road 1", pinCode = "411001" } },
            orderInfo = new OneAssistIntegration.OrderInfo { planCode = plan, partnerCode = "P1", applicationNo = "APP1" },
            paymentInfo = new OneAssistIntegration.PaymentInfo { paymentMode = "COD" }
        };

        [Fact]
        public void UploadRequest_OnboardsTheCustomer()
        {
            StandIn.Post("oneassist/authorizations", @"{""authorization"":""Basic b2E6a2V5""}");
            // Plan MPP12 is seeded with the name and price the reply should echo.
            StandIn.Post("oneassist/plans/MPP12", @"{""planName"":""Mobile Protection 1 Year"",""price"":999,""months"":12}");

            var ret = OneAssistIntegration.UploadRequest("Basic b2E6a2V5", Request("MPP12"));

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            var reply = (OneAssistIntegration.UploadRequestResponseInfo)IntegrationConvert.JsonToClass(typeof(OneAssistIntegration.UploadRequestResponseInfo), ret.JsonDataTable);
            Assert.Equal("Mobile Protection 1 Year", reply.customerOrderInfo.planName);
            Assert.Equal(999, reply.customerOrderInfo.price);
            // The product name joins the asset make and model with a space: "Acme" and "A5" give
            // "Acme A5".
            Assert.Equal("Acme A5", reply.productInfo.productName);
            // A membership number is issued for the new customer.
            Assert.False(string.IsNullOrEmpty(reply.membershipInfo.membershipNumber));

            var noPlan = OneAssistIntegration.UploadRequest("Basic b2E6a2V5", Request(""));
            Assert.Equal(IntegrationReturnCode.Error, noPlan.ReturnCode);
            Assert.StartsWith("Error ", noPlan.Message);
            // An empty plan code is refused. The message starts with "Error " and carries the
            // service's "planCode is mandatory".
            Assert.Contains("planCode is mandatory", noPlan.Message);
        }
    }
}
