using System;
using System.Collections.Generic;
using Xunit;
using static Integration.BankIntegration;

namespace Integration.Tests
{
    public class ICICITests
    {
        /// <summary>
        /// Takes the first 12 hex characters of a new GUID.
        /// </summary>
        static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>A corporate user registered through the library and approved at the bank.</summary>
        static ICICI.PaymentRegistrationRequest Registered(string aggregator = "")
        {
            var user = new ICICI.PaymentRegistrationRequest { Agregator = aggregator, corp_id = "CORP" + Unique(), user_id = "USER1", urn = "URN" + Unique() };
            var request = ICICI.RegistrationRequest(user);
            Assert.True(request.ReturnCode == IntegrationReturnCode.Ok, request.Message);
            // Before approval at the bank, the status call returns this message.
            Assert.Equal("Pending for Self Approval", ICICI.RegistrationStatus(user).Message);
            StandIn.Post("icici/users/" + user.corp_id + "/USER1/approve", "{}");
            Assert.Equal(IntegrationReturnCode.Ok, ICICI.RegistrationStatus(user).ReturnCode);
            return user;
        }

        static ICICI.PaymentTransactionRequest Transfer(ICICI.PaymentRegistrationRequest user, string account, string ifsc, double amount) =>
            new ICICI.PaymentTransactionRequest { Agregator = user.Agregator, corp_id = user.corp_id, user_id = user.user_id, urn = user.urn, debit_account = account, credit_account = "50100" + Unique().Substring(0, 6), payee_name = "Vendor", ifsc_code = ifsc, transaction_id = Guid.NewGuid().ToString(), amount = amount };

        [Fact]
        public void RegistrationLifecycle_ForBothAggregators()
        {
            // The lifecycle runs once with the aggregator "Garmero" and once with the default
            // empty aggregator.
            var user = Registered("Garmero");
            Assert.Equal(IntegrationReturnCode.Ok, ICICI.DeRegistration(user).ReturnCode);
            // Once a user is deregistered, its status call fails.
            Assert.Equal(IntegrationReturnCode.Error, ICICI.RegistrationStatus(user).ReturnCode);
            Assert.Equal(IntegrationReturnCode.Ok, ICICI.DeRegistration(Registered()).ReturnCode);

            var blank = ICICI.RegistrationRequest(new ICICI.PaymentRegistrationRequest { corp_id = "", user_id = "U" });
            // An empty corp_id is rejected with this message.
            Assert.Equal("Invalid Corporate / User ID", blank.Message);
        }

        [Fact]
        public void Transfers_EnquiryAndStatement()
        {
            var user = Registered();
            string account = "0004" + Unique().Substring(0, 8);

            var withOtp = Transfer(user, account, "HDFC0000123", 150000);
            Assert.Equal(IntegrationReturnCode.Ok, ICICI.CreateOTPForTransaction(withOtp).ReturnCode);
            withOtp.bank_otp = StandIn.Get("icici/otp/" + withOtp.transaction_id.Replace("-", ""));
            var sent = ICICI.Transaction(withOtp);
            Assert.Equal(IntegrationReturnCode.Ok, sent.ReturnCode);
            dynamic recorded = IntegrationConvert.JsonToDynamicObject(StandIn.Get("icici/transfers/" + withOtp.transaction_id.Replace("-", "")));
            Assert.Equal(sent.JsonDataTable, (string)recorded.UTRNUMBER);
            // A 150000 transfer to another bank is recorded as type RGS.
            Assert.Equal("RGS", (string)recorded.TXNTYPE);

            var large = Transfer(user, account, "SBIN0000001", 250000);
            // A 250000 transfer is sent without any OTP and is recorded as RTG, so the type
            // depends on the amount: 150000 gives RGS and 250000 gives RTG.
            Assert.Equal(IntegrationReturnCode.Ok, ICICI.Transaction(large).ReturnCode);
            Assert.Equal("RTG", (string)IntegrationConvert.JsonToDynamicObject(StandIn.Get("icici/transfers/" + large.transaction_id.Replace("-", ""))).TXNTYPE);

            // The IFSC is written in lower case here and a token is set.
            var internalTransfer = Transfer(user, account, "icic0001234", 500);
            internalTransfer.token = "TOKEN-1";
            Assert.Equal(IntegrationReturnCode.Ok, ICICI.Transaction(internalTransfer).ReturnCode);
            dynamic tpa = IntegrationConvert.JsonToDynamicObject(StandIn.Get("icici/transfers/" + internalTransfer.transaction_id.Replace("-", "")));
            Assert.Equal("TPA", (string)tpa.TXNTYPE);
            // The transfer is recorded as TPA under the IFSC ICIC0000011, not the one given, so
            // for an ICICI IFSC the library sends a fixed IFSC of its own.
            Assert.Equal("ICIC0000011", (string)tpa.IFSC);

            var wrongOtp = Transfer(user, account, "HDFC0000123", 10);
            wrongOtp.bank_otp = "000000";
            // The OTP "000000" is not the one issued, so the bank's "Invalid OTP" is returned as
            // Message.
            Assert.Equal("Invalid OTP", ICICI.Transaction(wrongOtp).Message);

            Assert.Equal(sent.JsonDataTable, ICICI.TransactionEnquiry(withOtp).Message);
            var unknown = Transfer(user, account, "HDFC0000123", 10);
            // A transfer that was never sent gives FAILURE in Message, not an error code.
            Assert.Equal("FAILURE", ICICI.TransactionEnquiry(unknown).Message);
            var statuses = ICICI.Payment_TransactionStatus(new List<ICICI.PaymentTransactionRequest> { withOtp, unknown });
            var read = (List<ICICI.PaymentTransactionStatusResponse>)IntegrationConvert.JsonToClass(typeof(List<ICICI.PaymentTransactionStatusResponse>), statuses.JsonDataTable);
            Assert.Equal(sent.JsonDataTable, read[0].utr_no);
            // Replies come back in the order of the input list: the sent transfer gets its UTR and
            // the unknown one gets Error.
            Assert.Equal(IntegrationReturnCode.Error, read[1].ReturnCode);
            // An empty list is refused with this message.
            Assert.Equal("Invalid Input: lstInfo", ICICI.Payment_TransactionStatus(new List<ICICI.PaymentTransactionRequest>()).Message);

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            var statement = ICICI.Payment_GetStatement(new ICICI.PaymentGetStatement { corp_id = user.corp_id, user_id = user.user_id, urn = user.urn, bank_acct_no = account, from_date = today, to_date = today });
            Assert.Equal(IntegrationReturnCode.Ok, statement.ReturnCode);
            var rows = (List<ICICI.BankStatement>)IntegrationConvert.JsonToClass(typeof(List<ICICI.BankStatement>), statement.JsonDataTable);
            // The three rows are the three transfers that went through; the one with the wrong OTP
            // adds no row.
            Assert.Equal(3, rows.Count);
            Assert.Equal(sent.JsonDataTable, rows[0].trans_id);
            Assert.Equal(150000, rows[0].amount);
            // The first row is the 150000 transfer, with debit_credit 0 for this outgoing payment.
            Assert.Equal(0, rows[0].debit_credit);
        }

        /// <summary>
        /// Instant OD is the first ICICI call of its process: it runs in a new AppDomain, where no
        /// other test's ICICI call has set the aggregator.
        /// </summary>
        [Fact]
        public void InstaOD_Replies_AsTheFirstICICICall()
        {
            // An offer for this mobile number is seeded with a limit of 500000.
            StandIn.Post("icici/offers/9000000011", @"{""limit"":500000,""roi"":14.5}");

            // The new domain reuses the current setup information, so the library loads afresh
            // there and starts with no static state from other tests.
            AppDomain domain = AppDomain.CreateDomain("InstaOD", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // CallInstaOD runs inside the new domain. Only strings cross back, through the
                // domain's data slots.
                domain.DoCallBack(CallInstaOD);
                Assert.Equal(500000, (int)IntegrationConvert.JsonToDynamicObject((string)domain.GetData("offer")).offer.limit);
                Assert.StartsWith("https://apibankingone.icicibank.com/imsl/", (string)IntegrationConvert.JsonToDynamicObject((string)domain.GetData("link")).link);
                Assert.Equal("C9", (string)IntegrationConvert.JsonToDynamicObject((string)domain.GetData("login")).CustomerId);
            }
            finally
            {
                // The domain is unloaded in finally, so it goes away even when an assert fails.
                AppDomain.Unload(domain);
            }
        }

        static void CallInstaOD()
        {
            AppDomain.CurrentDomain.SetData("offer", ICICI.InstaOD.OfferFetch(new ICICI.FetchOfferInput { urn = "URN1", mobile_no = "9000000011" }).JsonDataTable);
            AppDomain.CurrentDomain.SetData("link", ICICI.InstaOD.FetchOfferLink("000401000123").JsonDataTable);
            AppDomain.CurrentDomain.SetData("login", ICICI.InstaOD.GuestLogin("guest", "pw", "C9", "CC").JsonDataTable);
        }

        [Fact]
        public void DepositAcknowledgements()
        {
            Assert.Equal("MjkxNjY0OTk2Njc0MjE5MQ==", ICICI.Deposite_ReturnOK().iv);
            // The OK and duplicate acknowledgements carry different fixed iv values.
            Assert.Equal("ODcyMjQ2NDEyMjcxNjg2MA==", ICICI.Deposite_ReturnDuplicate().iv);
        }
    }

    public class SBITests
    {
        [Fact]
        public void FundsTransfer_ReturnsTheBanksReply()
        {
            var info = new SBI.PaymentTransactionRequest { aggregator_id = "AGG1", debit_Account_Number = "30000000001", credit_Amount = "1500", credit_Account_Number = "40000000002", IFSC = "SBIN0000300", beneficiary_Name = "Vendor", req_Refno = "R1" };

            var payment = SBI.MakeSinglePayment(info);
            Assert.Equal(IntegrationReturnCode.Ok, payment.ReturnCode);
            var reply = (SBI.PaymentTransactionRequestResponse)IntegrationConvert.JsonToClass(typeof(SBI.PaymentTransactionRequestResponse), payment.JsonDataTable);
            // The bank's reply echoes req_Refno "R1" as req_resno.
            Assert.Equal("R1", reply.req_resno);
            Assert.Equal("SUCCESS", reply.status);
            Assert.Equal(IntegrationReturnCode.Ok, SBI.OtpRequest(info).ReturnCode);

            info.IFSC = "";
            // A blank IFSC gives a Message starting with "Error: creditMap".
            Assert.StartsWith("Error: creditMap", SBI.MakeSinglePayment(info).Message);
        }
    }
}
