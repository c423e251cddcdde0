/*
 * Integration tests for two bank payment clients, HSBC and AxisPayment, each run after
 * StandIn.Post has written the client record that its setup's credentials must match. For HSBC,
 * the helpers build a setup, a vendor with one invoice covering its full amount, and a payment
 * file that wraps any number of vendors for one account. The main HSBC test sends a single payment
 * and then a bulk payment, and reads status and the statement for that same account. The Axis test
 * sends a transfer, finds it again by its customer reference, checks the balance left, and then
 * breaks the setup to get errors. Accounts and references include DateTime.Now.Ticks, so their
 * values differ between runs.
 */
using System;
using System.IO;
using Xunit;

namespace Integration.Tests
{
    public class HSBCTests
    {
        static HSBC.Setup Setup()
        {
            // Registers PROFILE1 with the same client id and secret that the returned setup
            // carries; a setup whose secret differs from this record is refused.
            StandIn.Post("hsbc/profiles/PROFILE1", @"{""client_id"":""hsbc-client"",""client_secret"":""hsbc-secret""}");
            // HSBC.Transaction resolves both key file names; when the public key file name points
            // at a missing file, the result is an error that names that file.
            return new HSBC.Setup { profile_name = "P1", api_profile_id = "PROFILE1", client_id = "hsbc-client", client_secret = "hsbc-secret", hsbc_public_key_file_name = "HSBCPublicKeyPGP.asc", client_private_key_file_name = "Extreme_private_prod.asc" };
        }

        static HSBC.RTGSPaymentInputVendorInfo Vendor(string reference, double amount)
        {
            // Every per-vendor identifier comes from reference: payment_ref_no is "E2E-" plus
            // reference and the account number is "5010" plus reference, so vendors with different
            // references never share them.
            var vendor = new HSBC.RTGSPaymentInputVendorInfo { customer_ref_no = reference, payment_ref_no = "E2E-" + reference, transaction_amount = amount, charges = "DEBT", beneficiary_rtgs_code = "HDFC0000001", beneficiary_name = "Vendor " + reference, beneficiary_country_code = "IN", beneficiary_account_no = "5010" + reference };
            // The single invoice covers the whole amount, so invoice and net amounts equal
            // transaction_amount unless a caller edits the invoices afterwards.
            vendor.invoices.Add(new HSBC.RTGSInvoice { liability_document_no = "INV-" + reference, invoice_document_date = "2024-05-30", invoice_amount = amount, net_amount = amount });
            return vendor;
        }

        static HSBC.RTGSPaymentInput Payment(string account, params HSBC.RTGSPaymentInputVendorInfo[] vendors)
        {
            // file_ref takes the current ticks, so every built file gets its own reference even
            // when the account and vendors are reused; the dates and bank fields stay fixed.
            var input = new HSBC.RTGSPaymentInput { file_ref = "F" + DateTime.Now.Ticks, file_date_time = "2024-06-01 10:00:00", hex_abc_id = "ABC1", batch_ref_no = "B1", payment_method_identification = "TRF", payment_type = "URGP", date_of_transaction = "2024-06-01", customer_detail = "Shop One", country_code = "IN", hsbc_account_no = account, hsbc_swift_code = "HSBCINBB", hsbc_country_code = "IN" };
            input.vendors.AddRange(vendors);
            return input;
        }

        [Fact]
        public void PaymentsStatusAndStatement()
        {
            var setup = Setup();
            // Ticks modulo 100000000 give up to eight digits after "0710", an account that differs
            // between runs, so the statement below counts only this run's payments.
            string account = "0710" + DateTime.Now.Ticks % 100000000;
            string single = "R" + DateTime.Now.Ticks % 1000000;

            // The 125000.5 payment is split over two invoices, 100000 plus 25000.5, which keeps
            // the invoice total equal to the amount; the status check later expects the same
            // 125000.5.
            var vendor = Vendor(single, 125000.5);
            vendor.invoices[0].invoice_amount = 100000;
            vendor.invoices.Add(new HSBC.RTGSInvoice { liability_document_no = "INV2-" + single, invoice_document_date = "2024-05-31", invoice_amount = 25000.5, net_amount = 25000.5 });
            var sent = HSBC.Transaction(Payment(account, vendor), setup);
            Assert.True(sent.ReturnCode == IntegrationReturnCode.Ok, sent.Message);
            // The reply holds a referenceId that starts with "HSBC" and a raw response whose
            // transactionReference is the vendor's customer reference.
            var reply = (HSBC.RequestResponse)IntegrationConvert.JsonToClass(typeof(HSBC.RequestResponse), sent.JsonDataTable);
            Assert.StartsWith("HSBC", reply.referenceId);
            Assert.Contains("\"transactionReference\":\"" + single + "\"", reply.response);

            // Vendor A gets a second invoice, so the bulk file holds two vendors and three
            // invoices.
            vendor = Vendor(single + "A", 10);
            vendor.invoices.Add(new HSBC.RTGSInvoice { liability_document_no = "INV2-" + single, invoice_document_date = "2024-05-31", invoice_amount = 5, net_amount = 5 });
            var bulk = HSBC.Transaction(Payment(account, vendor, Vendor(single + "B", 20)), setup);
            Assert.Equal(IntegrationReturnCode.Ok, bulk.ReturnCode);

            // Vendor A is changed only after the bulk send has returned, so only the next
            // single-vendor file carries the bad date and gets the preparation error.
            vendor.invoices[0].invoice_document_date = "not a date";
            Assert.Equal("Unable to prepare the payment file from the input", HSBC.Transaction(Payment(account, vendor), setup).Message);
            // This check runs after the rejected file and shows that the earlier bulk reply still
            // names vendor B.
            Assert.Contains(single + "B", ((HSBC.RequestResponse)IntegrationConvert.JsonToClass(typeof(HSBC.RequestResponse), bulk.JsonDataTable)).response);

            // Looks up the first single payment by its referenceId and its reference; the response
            // must report ACSC, and utr is itself JSON whose amount is 125000.5.
            var status = HSBC.TransactionStatus(setup, new HSBC.RTGSStatusInput { reference_id = reply.referenceId, message_id = "M1", batch_id = "B1", transaction_id = single, transaction_date = "2024-06-01", bank_account_no = account, customer_ref_no = single });
            Assert.True(status.ReturnCode == IntegrationReturnCode.Ok, status.Message);
            var statusReply = (HSBC.RequestResponse)IntegrationConvert.JsonToClass(typeof(HSBC.RequestResponse), status.JsonDataTable);
            Assert.Contains("\"status\":\"ACSC\"", statusReply.response);
            Assert.Equal(125000.5, (double)IntegrationConvert.JsonToDynamicObject(statusReply.utr).amount);

            // Only the date and the account are set; the three rows are the single payment and the
            // two bulk vendors, and the rejected file adds none.
            var statement = HSBC.GetBankStatement(setup, new HSBC.RTGSStatusInput { transaction_date = "2024-06-01", bank_account_no = account });
            dynamic rows = IntegrationConvert.JsonToDynamicObject(statement.JsonDataTable).transactions.transaction;
            Assert.Equal(3, (int)rows.Count);
        }

        [Fact]
        public void MissingKeyFileAndWrongHeadersAreErrors()
        {
            var setup = Setup();
            // Only the public key file name changes, so the error message must end with that name
            // followed by "not found".
            setup.hsbc_public_key_file_name = "missing.asc";
            var missing = HSBC.Transaction(Payment("1", Vendor("X1", 1)), setup);
            Assert.Equal(IntegrationReturnCode.Error, missing.ReturnCode);
            Assert.EndsWith("missing.asc not found", missing.Message);

            // A fresh setup restores the key file name, so the wrong secret alone causes the
            // unauthorised message.
            setup = Setup();
            setup.client_secret = "wrong";
            Assert.Equal("Unauthorised: invalid x-hsbc headers", HSBC.Transaction(Payment("1", Vendor("X3", 1)), setup).Message);
        }
    }

    public class AxisTests
    {
        static AxisPayment.Setup Setup()
        {
            // Seeds the client with corp code CORP9 and one account holding 500000, which is the
            // starting balance for the assertion below.
            StandIn.Post("axis/clients/axis-client", @"{""client_secret"":""axis-secret"",""corp_code"":""CORP9"",""accounts"":{""917020000000001"":500000}}");
            // The encryption key is read from the Configuration folder next to the test binaries
            // and trimmed, so a trailing newline in the file does not become part of the key.
            string key = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration", "axis-encryption-key.txt")).Trim();
            return new AxisPayment.Setup { corp_code = "CORP9", client_id = "axis-client", client_secret = "axis-secret", ChannelID = "ERP", P12FilePath = "axis-client.p12", P12FilePassword = "axis-test", EncryptionKey = key };
        }

        [Fact]
        public void TransferStatusAndBalance()
        {
            var setup = Setup();
            // A CRN that differs between runs; the status request finds the payment through it.
            string crn = "CRN" + DateTime.Now.Ticks % 10000000;
            var input = new AxisPayment.PaymentTransactionRequestInput { trans_id = Guid.NewGuid().ToString() };
            // One payment of 12500.5 from the seeded account, backed by a single invoice for the
            // same amount.
            var detail = new AxisPayment.PaymentTransactionRequest_BodyPayentDetail { txnPaymode = "NE", custUniqRef = crn, corpAccNum = "917020000000001", valueDate = "2024-06-01", txnAmount = 12500.5, beneName = "Vendor", beneCode = "V1", beneAccNum = "123456", beneAcType = "10", beneIfscCode = "HDFC0000001", beneBankName = "HDFC", txnType = "CUST" };
            detail.invoiceDetails.Add(new AxisPayment.PaymentTransactionRequest_BodyInvoiceDetail { invoiceAmount = 12500.5, invoiceNumber = "I1", invoiceDate = "2024-05-30", netAmount = 12500.5 });
            input.TransferPaymentRequestBody.paymentDetails.Add(detail);

            var sent = AxisPayment.Transaction(input, setup);
            Assert.Equal(IntegrationReturnCode.Ok, sent.ReturnCode);
            Assert.Equal("S", (string)IntegrationConvert.JsonToDynamicObject(sent.JsonDataTable).status);

            var statusInput = new AxisPayment.PaymentTransactionStatusInput { trans_id = Guid.NewGuid().ToString() };
            statusInput.TransferPaymentRequestBody.channelId = "ERP";
            statusInput.TransferPaymentRequestBody.corpCode = "CORP9";
            // The crn list holds the reference set on the payment, which ties this status lookup
            // to that transfer.
            statusInput.TransferPaymentRequestBody.crn.Add(crn);
            var status = AxisPayment.Status(statusInput, setup);
            Assert.Equal(IntegrationReturnCode.Ok, status.ReturnCode);
            // The first CUR_TXN_ENQ record must show PROCESSED.
            dynamic record = IntegrationConvert.JsonToDynamicObject(status.JsonDataTable).data.CUR_TXN_ENQ[0];
            Assert.Equal("PROCESSED", (string)record.transactionStatus);

            var balanceInput = new AxisPayment.PaymentTransactionGetBalanceInput { trans_id = Guid.NewGuid().ToString() };
            balanceInput.TransferPaymentRequestBody.channelId = "ERP";
            balanceInput.TransferPaymentRequestBody.corpCode = "CORP9";
            balanceInput.TransferPaymentRequestBody.corpAccNum = "917020000000001";
            var balance = AxisPayment.GetBalance(balanceInput, setup);
            // The seeded 500000 minus the 12500.5 transfer is 487499.5, returned as the string
            // "487499.50".
            Assert.Equal("487499.50", (string)IntegrationConvert.JsonToDynamicObject(balance.JsonDataTable).data.Balance);

            // setup is changed in place, so the wrong secret stays set for the missing-file call
            // as well.
            setup.client_secret = "wrong";
            Assert.Equal(IntegrationReturnCode.Error, AxisPayment.GetBalance(balanceInput, setup).ReturnCode);

            // The secret is still wrong here, yet the expected message is the missing-file one, so
            // the P12 path error must be reported before the credential failure.
            setup.P12FilePath = "missing.p12";
            Assert.StartsWith("Error: File not exist ", AxisPayment.GetBalance(balanceInput, setup).Message);
        }
    }
}
