/*
 * Builds a funds-transfer request body from a PaymentTransactionRequest as a dynamic
 * ExpandoObject, serializes it to JSON with Newtonsoft, and posts it through postData with the
 * Payment URL type. The IntegrationRetObject from that call is returned unchanged.
 */
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;

namespace Integration
{
    public static partial class BankIntegration
    {
        #region SBI

        public static partial class SBI
        {
            public static IntegrationRetObject MakeSinglePayment(PaymentTransactionRequest info)
            {
                // ExpandoObject members become JSON keys exactly as assigned, so the mixed casing
                // below (aPIReqRefNo, IFSCCode, OTP) is what the payload carries.
                dynamic payment = new ExpandoObject();

                payment.aggregatorID = info.aggregator_id;
                payment.paymentType = "FUNDS_TRANSFER";
                payment.debitAccountNumber = info.debit_Account_Number;

                payment.creditAmount = info.credit_Amount;
                payment.remarks = info.remarks;

                payment.reqRefNumber = info.req_Refno;
                payment.aPIReqRefNo = info.aPI_Req_RefNo;

                payment.yBAPIOTPRefNum = info.OTP_Refno;
                payment.corpOTPRefNo = info.corp_otp_refno;
                payment.OTP = info.otp;
                payment.corpOTPMobNo = info.corp_otp_mobile;

                dynamic credit = new ExpandoObject();
                credit.creditAccountNumber = info.credit_Account_Number;
                // The same credit_Amount is sent twice: at top level and inside the credit entry.
                credit.creditAmount = info.credit_Amount;

                credit.IFSCCode = info.IFSC;
                credit.purposeCode = info.purpose_Code;
                credit.otherPurposeCode = info.other_Purpose_Code;
                credit.mmid = info.mmid;
                credit.beneficiaryMobileNumber = info.beneficiary_Mobile;

                credit.beneficiaryName = info.beneficiary_Name;

                // creditMap serializes as a JSON array holding just this one credit, so each call
                // pays one beneficiary.
                List<object> creditMap = new List<object>();
                creditMap.Add(credit);
                payment.creditMap = creditMap;
                // Set to "Y" on every request, whatever the input holds.
                payment.oTPEnabled = "Y";
                payment.paymentDate = info.payment_Date;
                payment.scheduleStatus = info.schedule_status;

                payment.instructionPriority = info.instruction_priority;
                payment.gstin = info.gstin;
                // With default settings, fields left null in info still appear in the JSON as
                // null.
                string Content = Newtonsoft.Json.JsonConvert.SerializeObject(payment);

                IntegrationRetObject r = postData(Content, urltype.Payment);
                return r;
            }
        }
        #endregion
    }
}
