/*
 * Tests the RazorPay calls end to end against a service seeded over StandIn: payment links and
 * invoices, webhook signature checks, IFSC lookups, linked-account onboarding, and contacts, fund
 * accounts and payouts with their statement. Several tests use the id returned by one call as
 * input to the next, so the order of calls inside a test matters. Creation calls report
 * IntegrationReturnCode.Success and carry the new id in Message. Lookups report Ok and carry JSON
 * in JsonDataTable.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static Integration.RazorPayIntegration;

namespace Integration.Tests
{
    public class RazorPayTests
    {
        /// <summary>
        /// Computes HMAC-SHA256 over the ASCII bytes of body, keyed with the ASCII bytes of secret,
        /// and returns it as lowercase hex with BitConverter's dashes removed. The tests compare
        /// VerifySignature against this.
        /// </summary>
        static string Sign(string body, string secret)
        {
            using (var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(secret)))
                return BitConverter.ToString(hmac.ComputeHash(Encoding.ASCII.GetBytes(body))).Replace("-", "").ToLower();
        }

        static string NewAccountNumber()
        {
            // Appends the last eight digits or fewer of the current tick count, so each run seeds
            // a fresh account with a balance of 5000 and no earlier payouts. The statement
            // assertions depend on that clean starting point.
            string account = "2323" + DateTime.Now.Ticks % 100000000;
            StandIn.Post("razorpay/banking_accounts/" + account, @"{""balance"":5000,""payer_name"":""Owner"",""payer_account"":""9988776655"",""payer_ifsc"":""HDFC0000001""}");
            return account;
        }

        [Fact]
        public void GeneratePaymentLink_ReturnsTheShortUrlAndIds()
        {
            var info = new PayTMIntegration.LinkGenerationInput { bill_id = "BILL-17", amount = 125.456, linkName = "Invoice 17", customer_name = "Asha", customer_mobile = "9876543210", customer_email = "asha@example.com" };

            var ret = GeneratePaymentLink("AB1", "rzp_test_key", "secret", info);

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Success, ret.Message);
            // On success, Message holds the short URL, JsonDataTable the link id, and
            // JsonDataTableExtn echoes the bill_id passed in.
            Assert.StartsWith("https://rzp.io/i/", ret.Message);
            Assert.StartsWith("plink_", ret.JsonDataTable);
            Assert.Equal("BILL-17", ret.JsonDataTableExtn);
        }

        [Fact]
        public void GenerateInvoice_ReturnsTheInvoice()
        {
            // Unlike the other calls, this one returns a LinkResponse, so success is read from
            // Success and ErrorMessage instead of a return code.
            LinkResponse ret = GenerateInvoice("AB1", "rzp_test_key", "secret", "1", "INV-1", 250.75, "Invoice 1");

            Assert.True(ret.Success, ret.ErrorMessage);
            Assert.StartsWith("inv_", ret.id);
            Assert.StartsWith("order_", ret.order_id);
            Assert.StartsWith("https://rzp.io/i/", ret.short_url);
        }

        [Fact]
        public void VerifySignature_AcceptsOnlyTheSecretsSignature()
        {
            // The signed text is invoice id, receipt, status and payment id joined by pipes, in
            // the same order as VerifySignature's first four arguments.
            string signature = Sign("inv_1|R-1|paid|pay_1", "s3cret");

            Assert.True(VerifySignature("inv_1", "R-1", "paid", "pay_1", signature, "s3cret"));
            // Changing only the payment id must make the same signature fail.
            Assert.False(VerifySignature("inv_1", "R-1", "paid", "pay_2", signature, "s3cret"));
            string query = "razorpay_invoice_id=inv_1&razorpay_invoice_receipt=R-1&razorpay_invoice_status=paid&razorpay_payment_id=pay_1&razorpay_signature=";
            // The single-string overload takes the whole callback URL, reads the razorpay_ fields
            // from its query, and returns a message instead of a bool.
            Assert.Equal("Call from RazorPay", VerifySignature("https://erp.example/paid?" + query + signature, "s3cret"));
            // A bare query string checked with a different secret gives "Spam call".
            Assert.Equal("Spam call", VerifySignature(query + signature, "other"));
        }

        [Fact]
        public void GetIFSCDetail_KnownAndUnknownCodes()
        {
            // Seeds the one IFSC record the lookup below should find.
            StandIn.Post("razorpay/ifsc", @"{""IFSC"":""KKBK0000958"",""BANK"":""Kotak Mahindra Bank"",""BRANCH"":""Andheri"",""CITY"":""Mumbai"",""NEFT"":true,""RTGS"":true,""IMPS"":true,""UPI"":true}");

            var ret = GetIFSCDetail("KKBK0000958");
            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.Equal("Kotak Mahindra Bank", (string)IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable).BANK);

            // An unknown code is an Error with "Not Found". An empty code gets its own message,
            // checked next.
            var missing = GetIFSCDetail("ZZZZ0000000");
            Assert.Equal(IntegrationReturnCode.Error, missing.ReturnCode);
            Assert.Equal("Not Found", missing.Message);

            Assert.Equal("Blank Response from GetIFSCDetail", GetIFSCDetail("").Message);
        }

        [Fact]
        public void LinkedAccountOnboarding()
        {
            var account = CreateAccount(new AccountsDetail { email = "shop@example.com", phone = "9000000001", legal_business_name = "Shop One", business_type = "partnership", category = "ecommerce", subcategory = "fashion_and_lifestyle", street1 = "1 Road", street2 = "", city = "Pune", state = "MH", postal_code = "411001", country = "IN", pan = "AAAAA1234A", gst = "", cin = "", description = "Clothes" });
            Assert.True(account.ReturnCode == IntegrationReturnCode.Success, account.Message);
            // On success, Message carries the new account id. Every later onboarding call needs
            // it.
            string account_id = account.Message;
            Assert.StartsWith("acc_", account_id);

            var stakeholder = CreateStakeholder(new StakeholderDetail { name = "Ravi", email = "ravi@example.com", phone = "9000000002", pan = "BBBBB1234B" }, account_id);
            Assert.StartsWith("sth_", stakeholder.Message);
            Assert.StartsWith("acc_prd_", AddProduct("route", account_id).Message);
            // Account-level documents pass an empty stakeholder id. Stakeholder documents pass the
            // id from CreateStakeholder.
            Assert.Equal(IntegrationReturnCode.Ok, UploadDocument(new UploadDocumentDetail { document_type = DocumentType.Account, sub_type = "business_pan_url", file = "pan.pdf" }, account_id, "").ReturnCode);
            Assert.Equal(IntegrationReturnCode.Ok, UploadDocument(new UploadDocumentDetail { document_type = DocumentType.Stakeholder1, sub_type = "personal_pan", file = "pan.pdf" }, account_id, stakeholder.Message).ReturnCode);

            // Terms cannot be fetched while the account is inactive. The StandIn call below
            // switches the account to active, after which the same fetch succeeds.
            var inactive = FetchTermCondition(account_id);
            Assert.Equal(IntegrationReturnCode.Error, inactive.ReturnCode);
            Assert.Equal("Razorpay Term & Condition Action, Account not active", inactive.Message);

            StandIn.Post("razorpay/accounts/" + account_id + "/status/active", "{}");
            var terms = FetchTermCondition(account_id);
            Assert.Equal(IntegrationReturnCode.Ok, terms.ReturnCode);
            Assert.Contains("Shop One", (string)IntegrationConvert.JsonToDynamicObject(terms.JsonDataTable).terms);
            // After terms are accepted with true, a fresh fetch reports accepted as true.
            Assert.Equal(IntegrationReturnCode.Ok, RazorpayTermConditionAction(account_id, true).ReturnCode);
            Assert.True((bool)IntegrationConvert.JsonToDynamicObject(FetchTermCondition(account_id).JsonDataTable).accepted);
        }

        [Fact]
        public void ContactsFundAccountsPayoutsAndStatement()
        {
            string account = NewAccountNumber();
            var contact = CreateContact(new ContactDetail { name = "Vendor A", email = "a@example.com", phone = "9000000003", type = ContactType.vendor, reference_id = "V1" });
            Assert.StartsWith("cont_", contact.Message);
            var bank = CreateFundAccount(new FundAccountDetail { contact_id = contact.Message, account_type = FundAccountType.bank_account, name = "Vendor A", account_no = "1234567890", ifsc = "HDFC0000053" });
            Assert.StartsWith("fa_", bank.Message);
            // A card fund account needs no IFSC.
            Assert.StartsWith("fa_", CreateFundAccount(new FundAccountDetail { contact_id = contact.Message, account_type = FundAccountType.card, name = "Vendor A", account_no = "4111111111111111" }).Message);

            // Amounts are in paisa, so 150000 is 1500 rupees.
            var payout = Payout(new PayoutDetail { account_number = account, fund_account_id = bank.Message, amount_in_paisa = 150000, currency = "INR", mode = PayoutMode.IMPS, purpose = PayoutPurpose.vendor_bill, reference_id = "P1", narration = "Bill 1" });
            Assert.True(payout.ReturnCode == IntegrationReturnCode.Success, payout.Message);
            Assert.StartsWith("pout_", payout.Message);

            // The contact and fund account carry no ids here. The pout_ result shows that the
            // composite call makes the payout from the details alone.
            var composite = PayoutComposite(new ContactDetail { name = "Vendor B", type = ContactType.vendor }, new FundAccountDetail { account_type = FundAccountType.bank_account, name = "Vendor B", account_no = "55555", ifsc = "ICIC0000001" },
                new PayoutDetail { account_number = account, amount_in_paisa = 20000, currency = "INR", mode = PayoutMode.NEFT, purpose = PayoutPurpose.payout });
            Assert.StartsWith("pout_", composite.Message);

            var link = PayoutLink(new PayoutLinkDetail { account_number = account, contact = new ContactDetail { name = "Vendor C", phone = "9000000004", type = ContactType.customer }, amount_in_paisa = 1000, currency = "INR", purpose = PayoutPurpose.refund, description = "Refund", receipt_no = "R9" });
            Assert.StartsWith("poutlk_", link.Message);

            // A payout to an unknown fund account fails, and Message reports the service's error
            // text.
            var rejected = Payout(new PayoutDetail { account_number = account, fund_account_id = "fa_unknown", amount_in_paisa = 100, currency = "INR" });
            Assert.Equal(IntegrationReturnCode.Error, rejected.ReturnCode);
            Assert.Equal("Error: Fund account fa_unknown does not exist", rejected.Message);

            var statement = GetAccountStatement(account);
            Assert.Equal(IntegrationReturnCode.Ok, statement.ReturnCode);
            dynamic rows = IntegrationConvert.JsonToDynamicObject(statement.JsonDataTable);
            // The three rows are the opening credit from the seeded payer, the 1500 IMPS payout
            // and the 200 NEFT composite payout. The payout link and the rejected payout add no
            // rows. The closing balance is 5000 − 1500 − 200 = 3300.
            Assert.Equal(3, (int)rows.Count);
            Assert.Equal("Owner", (string)rows[0].payer_name);
            Assert.Equal(1500m, (decimal)rows[1].debit);
            Assert.Equal(bank.Message, (string)rows[1].fund_account_id);
            Assert.Equal(3300m, (decimal)rows[2].balance);
        }
    }
}
