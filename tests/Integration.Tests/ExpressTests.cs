using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Integration.Tests
{
    public class ExpressTDSTests
    {
        /// <summary>
        /// "9" plus the clock ticks modulo 10^9, padded to nine digits, gives a ten-digit number;
        /// ticks ending in 000012345 give "9000012345".
        /// </summary>
        static string NewMobile() => "9" + (DateTime.Now.Ticks % 1000000000).ToString("000000000");

        /// <summary>Signs up a new account through the library and returns its setup.</summary>
        static ExpressTDSIntegration.IntegrationSetup SignUp()
        {
            var setup = new ExpressTDSIntegration.IntegrationSetup { mobile_no = NewMobile(), email = "tds@example.com", full_name = "Tax Desk", password = "Secret#1" };
            var otp = ExpressTDSIntegration.GetOTPForSignup(setup.mobile_no, setup.email);
            Assert.Equal(IntegrationReturnCode.Ok, otp.ReturnCode);
            string code = StandIn.Get("express/ab-app.expresstds.com/otp/" + otp.JsonDataTable);

            // A wrong code fails with the service's message, so one account goes through both the
            // failed and the successful signup.
            var wrong = ExpressTDSIntegration.Signup(setup, "000000", otp.JsonDataTable, "Org");
            Assert.Equal(IntegrationReturnCode.Error, wrong.ReturnCode);
            Assert.Contains("The OTP entered is invalid.", wrong.Message);

            var done = ExpressTDSIntegration.Signup(setup, code, otp.JsonDataTable, "Tax Desk Pvt Ltd");
            Assert.Equal(IntegrationReturnCode.Ok, done.ReturnCode);
            // The successful signup returns the updated setup, marked as registered and carrying a
            // token.
            var saved = (ExpressTDSIntegration.IntegrationSetup)IntegrationConvert.JsonToClass(typeof(ExpressTDSIntegration.IntegrationSetup), done.JsonDataTable);
            Assert.True(saved.already_registered);
            Assert.False(string.IsNullOrEmpty(saved.token));
            return saved;
        }

        [Fact]
        public void SignupLoginAndTheReturnCycle()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceLog", "ExpressTDS" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The log's current length is recorded so only the bytes written during this test are
            // searched below; a missing log counts as empty.
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            var setup = SignUp();
            var login = ExpressTDSIntegration.Login(setup.mobile_no, setup.password);
            Assert.Equal(IntegrationReturnCode.Ok, login.ReturnCode);
            Assert.Equal(IntegrationReturnCode.Error, ExpressTDSIntegration.Login(setup.mobile_no, "wrong").ReturnCode);
            // The password used at signup and login must not appear in anything logged during the
            // test.
            Assert.DoesNotContain(setup.password, System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(log).Skip((int)logged).ToArray()));
            string token = login.JsonDataTable;

            // The TAN is "PNEA", five digits from the clock and "B".
            string tan = "PNEA" + (DateTime.Now.Ticks % 100000).ToString("00000") + "B";
            string deductor = StandIn.Post("expresstds/deductors", @"{""tan"":""" + tan + @""",""name"":""Shop One"",""challans"":[{""challan_no"":""00042"",""amount"":5000}]}");
            Assert.Equal(deductor, ExpressTDSIntegration.GetDeductorID(tan, token).Message);

            // Each deductee's id comes back in Message. Firm type Company is stored as COMPANY and
            // Individual as OTHER_THAN_COMPANY, as read back below.
            var company = ExpressTDSIntegration.SaveDeductee("1", "", deductor, "Vendor Ltd", "AAACV1234F", token, AbFirmType.Company);
            var person = ExpressTDSIntegration.SaveDeductee("2", "", deductor, "Ravi", "ABCPR1234K", token, AbFirmType.Individual);
            Assert.Equal(IntegrationReturnCode.Ok, company.ReturnCode);

            var missing = ExpressTDSIntegration.GetReturnID(deductor, 2024, QuarterEnum.Q1, ExpressTDSIntegration.TDSFormType._26Q, token, ExpressTDSIntegration.url_type.GetReturnID);
            // Looking up a return that has not been created fails.
            Assert.Equal(IntegrationReturnCode.Error, missing.ReturnCode);
            // PostReturnID creates the return for the 2024 Q1 26Q, and a later lookup returns the
            // same id.
            var created = ExpressTDSIntegration.GetReturnID(deductor, 2024, QuarterEnum.Q1, ExpressTDSIntegration.TDSFormType._26Q, token, ExpressTDSIntegration.url_type.PostReturnID);
            var found = ExpressTDSIntegration.GetReturnID(deductor, 2024, QuarterEnum.Q1, ExpressTDSIntegration.TDSFormType._26Q, token, ExpressTDSIntegration.url_type.GetReturnID);
            Assert.Equal(IntegrationReturnCode.Ok, found.ReturnCode);
            Assert.Equal(created.JsonDataTable, found.JsonDataTable);

            // The amounts are given as numbers: rate 2 and 2000 of TDS on a payment of 100000.
            var added = ExpressTDSIntegration.AddTransaction(new ExpressTDSIntegration.TransactionInfo { deductor_id = deductor, deductee_id = company.Message, return_id = found.JsonDataTable, nature_of_payment_id = "194C", tds_rate_b100 = 2, paid_amtp = 100000, tds_amtp = 2000, payment_date = "2024-05-10", deduction_date = "2024-05-12" }, token);
            Assert.Equal(IntegrationReturnCode.Ok, added.ReturnCode);

            dynamic held = IntegrationConvert.JsonToDynamicObject(StandIn.Get("expresstds/deductors/" + deductor));
            Assert.Equal("COMPANY", (string)held.deductees[0].deductee_type);
            Assert.Equal("OTHER_THAN_COMPANY", (string)held.deductees[1].deductee_type);
            Assert.Equal(person.Message, (string)held.deductees[1].deductee_id);
            Assert.Equal("100000", (string)held.transactions[0].paid_amtp);
            Assert.Equal("2024-05-12", (string)held.transactions[0].deduction_date);

            // The return and challan details are asked for by deductor id alone. They come back
            // with the data wrapped under "data".
            var returns = ExpressTDSIntegration.GetReturnDetail(deductor);
            Assert.Equal(found.JsonDataTable, (string)IntegrationConvert.JsonToDynamicObject(returns.JsonDataTable).data.returns[0].return_id);
            var challans = ExpressTDSIntegration.GetPaymentDetail(deductor);
            Assert.Equal("00042", (string)IntegrationConvert.JsonToDynamicObject(challans.JsonDataTable).data.challans[0].challan_no);
        }
    }

    public class ExpressGSTTests
    {
        [Fact]
        public void SignupCaptchaCompanyAndUploads()
        {
            // The GST mobile starts with "8" and is otherwise built as in the TDS test.
            var setup = new ExpressGSTIntegration.IntegrationSetup { mobile_no = "8" + (DateTime.Now.Ticks % 1000000000).ToString("000000000"), email = "gst@example.com", full_name = "GST Desk", password = "Secret#2" };
            var otp = ExpressGSTIntegration.GetOTPForSignup(setup.mobile_no, setup.email);
            var signed = ExpressGSTIntegration.Signup(setup, StandIn.Get("express/ab-app.expressgst.com/otp/" + otp.JsonDataTable), otp.JsonDataTable, "GST Desk");
            Assert.Equal(IntegrationReturnCode.Ok, signed.ReturnCode);
            var login = ExpressGSTIntegration.Login(setup.mobile_no, "Secret#2");
            Assert.Equal(IntegrationReturnCode.Ok, login.ReturnCode);
            string token = login.JsonDataTable;

            // A token the service does not know gets no captcha.
            Assert.Equal(IntegrationReturnCode.Error, ExpressGSTIntegration.Captcha("expired-token").ReturnCode);
            var captcha = ExpressGSTIntegration.Captcha(token);
            Assert.Equal(IntegrationReturnCode.Ok, captcha.ReturnCode);
            string text = StandIn.Get("expressgst/captcha/" + captcha.JsonDataTable);
            Assert.StartsWith("data:image/svg+xml;base64,", captcha.JsonDataTableExtn);
            // A wrong captcha answer gives no company id.
            Assert.Equal(IntegrationReturnCode.Error, ExpressGSTIntegration.GetCompanyID("gstuser", "gstpass", captcha.JsonDataTable, "wrong", token).ReturnCode);

            // A new captcha is fetched for the correct attempt.
            captcha = ExpressGSTIntegration.Captcha(token);
            var company = ExpressGSTIntegration.GetCompanyID("gstuser", "gstpass", captcha.JsonDataTable, StandIn.Get("expressgst/captcha/" + captcha.JsonDataTable), token);
            Assert.Equal(IntegrationReturnCode.Ok, company.ReturnCode);

            string books = Path.Combine(Path.GetTempPath(), "books-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(books, "invoice,amount\nS-1,1180\n");
            // GSTR1 is uploaded for May 2024 and GSTR2 for June 2024 from the same file.
            Assert.Equal(IntegrationReturnCode.Ok, ExpressGSTIntegration.UploadGSTR1(company.JsonDataTable, 2024, 5, books, token).ReturnCode);
            Assert.Equal(IntegrationReturnCode.Ok, ExpressGSTIntegration.UploadGSTR2(company.JsonDataTable, 2024, 6, books, token).ReturnCode);

            dynamic held = IntegrationConvert.JsonToDynamicObject(StandIn.Get("expressgst/companies/" + company.JsonDataTable));
            Assert.Equal("GSTR1", (string)held.uploads[0].kind);
            // The company record keeps uploads in call order, with the kind, the month as a string
            // and the file's text.
            Assert.Equal("5", (string)held.uploads[0].month);
            Assert.Equal("invoice,amount\nS-1,1180\n", (string)held.uploads[0].content);
            Assert.Equal("GSTR2", (string)held.uploads[1].kind);
        }
    }
}
