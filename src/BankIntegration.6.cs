/*
 * Builds a funds-transfer request carrying OTP reference fields from a PaymentTransactionRequest,
 * serializes it to JSON with Newtonsoft, and sends it through postData to the Payment URL type.
 * The result is returned unchanged.
 */
using System.Collections.Generic;


namespace Integration
{
    public  static partial class BankIntegration
    {

        public static partial class SBI
        {
            public static IntegrationRetObject OtpRequest(PaymentTransactionRequest info)
            {
                // ExpandoObject properties become JSON keys exactly as written, so casings like
                // "aPIReqRefNo", "yBAPIOTPRefNum" and "OTP" must stay as they are.
                dynamic data = new System.Dynamic.ExpandoObject();

                data.aggregatorID = info.aggregator_id;
                data.paymentType = "FUNDS_TRANSFER";
                data.debitAccountNumber = info.debit_Account_Number;
                data.creditAmount = info.credit_Amount;
                data.remarks = info.remarks;
                data.reqRefNumber = info.req_Refno;
                data.aPIReqRefNo = info.aPI_Req_RefNo;
                data.yBAPIOTPRefNum = info.OTP_Refno;
                data.corpOTPRefNo = info.corp_otp_refno;
                data.OTP = info.otp;
                data.corpOTPMobNo = info.corp_otp_mobile;
                // Holds the beneficiary side of the transfer. creditAmount repeats the top-level
                // amount.
                dynamic info1 = new System.Dynamic.ExpandoObject();
                info1.creditAccountNumber = info.credit_Account_Number;
                info1.creditAmount = info.credit_Amount;
                info1.IFSCCode = info.IFSC;
                info1.purposeCode = info.purpose_Code;
                info1.otherPurposeCode = info.other_Purpose_Code;
                info1.mmid = info.mmid;
                info1.beneficiaryMobileNumber = info.beneficiary_Mobile;
                info1.beneficiaryName = info.beneficiary_Name;


                // creditMap serializes as a JSON array, and this method always sends exactly one
                // credit entry in it.
                List<object> list = new List<object>();
             
                list.Add(info1);
                data.creditMap = list;


                // Always set to "Y", whatever the incoming request holds.
                data.oTPEnabled = "Y";
                data.paymentDate = info.payment_Date;
                data.scheduleStatus = info.schedule_status;
                data.instructionPriority = info.instruction_priority;
                data.gstin = info.gstin;

                // Null values from info are still written as JSON null, because default serializer
                // settings are used.
                string filedata = Newtonsoft.Json.JsonConvert.SerializeObject(data);


                var retdata = postData(filedata, urltype.Payment);

                return retdata;
            }



        }
    }
}
