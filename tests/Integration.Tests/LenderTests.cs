/*
 * Integration tests for three lender clients, Bajaj Finance, HDB Finance and IDFC Finance. Each
 * test first posts a client or user record and one deal with StandIn.Post. It then fetches the
 * delivery order or loan by its number, parses JsonDataTable to check fields, and repeats the call
 * with a wrong secret or password to assert the error. The upload tests read "lenders/held" with
 * StandIn.Get to see what the client sent.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Integration.Tests
{
    public class BajajFinanceTests
    {
        /// <summary>
        /// The secret parameter keeps the seeded client record unchanged while the setup passes
        /// some other secret; the subscription key and partner code match the deal record posted
        /// below.
        /// </summary>
        static BajajFinanceIntegration.IntegrationSetup Setup(string secret = "bfl-secret")
        {
            StandIn.Post("lenders/azure/clients/bfl-client", @"{""client_secret"":""bfl-secret""}");
            StandIn.Post("lenders/bajaj/deals/DL1001", @"{""partner"":""P77"",""subscription_key"":""sub-key"",""DoDetails"":{""DealID"":""DL1001"",""DONumber"":""DO-55"",""CustomerName"":""Meera"",""NetLoanAmount"":24000.5,""Tenure"":""6""}}");
            return new BajajFinanceIntegration.IntegrationSetup { client_id = "bfl-client", client_secret = secret, ocp_apim_subs_key = "sub-key", partner_code = "P77" };
        }

        [Fact]
        public void GetDORequest_SignsInThenReadsTheDeal()
        {
            // Sign-in and the deal read happen in one call, and the deal fields come back in
            // JsonDataTable.
            var ret = BajajFinanceIntegration.GetDORequest(Setup(), "DL1001");

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            var details = (BajajFinanceIntegration.FinanceApproval)IntegrationConvert.JsonToClass(typeof(BajajFinanceIntegration.FinanceApproval), ret.JsonDataTable);
            Assert.Equal("DO-55", details.DONumber);
            Assert.Equal(24000.5, details.NetLoanAmount);

            // No deal is posted for DL9999, so the lookup fails with a message that names the
            // deal.
            var unknown = BajajFinanceIntegration.GetDORequest(Setup(), "DL9999");
            Assert.Equal(IntegrationReturnCode.Error, unknown.ReturnCode);
            Assert.Equal("No DO details found for deal DL9999", unknown.Message);

            // With a wrong secret, the error message must contain the AADSTS7000215 code from the
            // sign-in step.
            var refused = BajajFinanceIntegration.GetDORequest(Setup("wrong"), "DL1001");
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            Assert.Contains("AADSTS7000215", refused.Message);
        }

        [Fact]
        public void UploadInvoice_SendsTheDocuments()
        {
            var info = new BajajFinanceIntegration.FCAPOSBajajDocUploadInfo { id = "DL1001", invoiceNumber = "INV-88", invoiceDate = "2024-06-01", product_Invoice_Amount = 26000 };
            // The file body is base64 text; the test checks only the invoice number on arrival,
            // not the file fields.
            info.files.Add(new BajajFinanceIntegration.FCAPOSBajajDocUploadFileInfo { name = "invoice.pdf", fileType = "pdf", body = "JVBERi0xLjQ=", docType = "Invoice" });

            var ret = BajajFinanceIntegration.UploadInvoice(Setup(), info);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // "lenders/held" holds the requests the client sent, so this confirms the upload
            // payload carried the invoice number.
            Assert.Contains("\"invoiceNumber\":\"INV-88\"", StandIn.Get("lenders/held"));
        }
    }

    public class HDBFinanceTests
    {
        static HDBFinanceIntegration.IntegrationSetup Setup(string secret = "hdb-secret")
        {
            StandIn.Post("lenders/hdb/clients/hdb-client", @"{""client_secret"":""hdb-secret""}");
            StandIn.Post("lenders/hdb/deals/HDB-DO-1", @"{""sDoNumber"":""HDB-DO-1"",""sCustomerName"":""Kiran"",""sNetLoanAmount"":18000,""sDOStatus"":""APPROVED""}");
            // institutaion_name and is_production go to the client unchanged; the UAT case below
            // flips is_production.
            return new HDBFinanceIntegration.IntegrationSetup { client_identifier = "hdb-client", client_secret = secret, institutaion_name = "HDBFS", is_production = true };
        }

        [Fact]
        public void GetDORequest_ReadsTheDeal()
        {
            var ret = HDBFinanceIntegration.GetDORequest(Setup(), "HDB-DO-1");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            var deal = (HDBFinanceIntegration.RequestResponse)IntegrationConvert.JsonToClass(typeof(HDBFinanceIntegration.RequestResponse), ret.JsonDataTable);
            Assert.Equal("Kiran", deal.sCustomerName);
            Assert.Equal(18000, deal.sNetLoanAmount);

            // The client record still holds hdb-secret, so passing "wrong" must produce the
            // credential error.
            var refused = HDBFinanceIntegration.GetDORequest(Setup("wrong"), "HDB-DO-1");
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            Assert.Contains("Invalid client identifier or secret", refused.Message);
        }

        [Fact]
        public void UploadInvoiceImage_PushesTheInvoiceWithTheImageUrl()
        {
            // invoice_date has a time part that the client drops: the held request must show only
            // "2024-06-01".
            var info = new HDBFinanceIntegration.UploadInvoiceImageInfo { do_no = "HDB-DO-1", product = "DPL", file_name = "inv.pdf", file_data = "JVBERi0xLjQ=", dealer_name = "Dealer", invoice_no = "HI-9", invoice_date = "2024-06-01 00:00:00", dealer_id = "D1", serial_imei_no = "IMEI1", barcode_no = "B1" };

            var ret = HDBFinanceIntegration.UploadInvoiceImage(Setup(), info);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // A successful upload returns text starting with ACK in JsonDataTable.
            Assert.StartsWith("ACK", ret.JsonDataTable);
            string held = StandIn.Get("lenders/held");
            Assert.Contains("\"sInvoiceNumber\":\"HI-9\"", held);
            Assert.Contains("\"sInvoiceDate\":\"2024-06-01\"", held);

            var uat = Setup();
            // A UAT setup and an invoice number built from a fresh GUID let the scan below pick
            // out only this upload among every held push.
            uat.is_production = false;
            info.invoice_no = "HI-" + Guid.NewGuid().ToString("N");
            Assert.Equal(IntegrationReturnCode.Ok, HDBFinanceIntegration.UploadInvoiceImage(uat, info).ReturnCode);
            var hosts = new List<string>();
            // oData? skips pushes that have no oData, since their comparison is false; each match
            // adds its host, and exactly one host, the UAT one, must be found.
            foreach (dynamic push in IntegrationConvert.JsonToDynamicObject(StandIn.Get("lenders/held")))
                if ((string)push.data.oData?.sInvoiceNumber == info.invoice_no) hosts.Add((string)push.data.host);
            Assert.Equal(new[] { "uat.lender.example" }, hosts);
        }
    }

    public class IDFCFinanceTests
    {
        [Fact]
        public void GetOrderRequest_LooksUpAndConfirms()
        {
            StandIn.Post("lenders/idfc/users/idfc-user", @"{""password"":""idfc-pass""}");
            StandIn.Post("lenders/idfc/deals/IDFC-DO-7", @"{""VANnumber"":""VAN7"",""loanDetails"":{""DONumber"":""IDFC-DO-7"",""DealerName"":""Best Phones"",""Net_Loan_Amount"":30000,""CustomerName"":""Anil""}}");
            // dealer_name matches the DealerName of the posted deal, and the credentials match the
            // posted user.
            var setup = new IDFCFinanceIntegration.IntegrationSetup { dealer_name = "Best Phones", user_name = "idfc-user", password = "idfc-pass" };

            var ret = IDFCFinanceIntegration.GetOrderRequest(setup, "IDFC-DO-7");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            var loan = (IDFCFinanceIntegration.RequestResponse)IntegrationConvert.JsonToClass(typeof(IDFCFinanceIntegration.RequestResponse), ret.JsonDataTable);
            Assert.Equal("Anil", loan.loanDetails.CustomerName);
            Assert.Equal(30000, loan.loanDetails.Net_Loan_Amount);
            // JsonDataTableExtn is a record id starting with REC, and the confirmation held
            // afterwards must carry that same recordId.
            Assert.StartsWith("REC", ret.JsonDataTableExtn);
            Assert.Contains("\"recordId\":\"" + ret.JsonDataTableExtn + "\"", StandIn.Get("lenders/held"));

            setup.password = "wrong";
            var refused = IDFCFinanceIntegration.GetOrderRequest(setup, "IDFC-DO-7");
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            // A wrong password gives no body, and the client reports this as Blank Response.
            Assert.Equal("Blank Response", refused.Message);
        }
    }
}
