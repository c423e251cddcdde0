/*
 * Fetches a bank statement through GetBankStatement and rewrites its JSON payload as a list of
 * BankStatement records. The raw result is passed back unchanged when the fetch fails, when the
 * payload does not parse, or when it holds no Record. A RESPONSE other than "SUCCESS" becomes an
 * error carrying the MESSAGE text. Record may be a list or a single object, and both shapes map
 * the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Integration
{
    public static partial class BankIntegration
    {
        public static partial class ICICI
        {
            public static IntegrationRetObject Payment_GetStatement(PaymentGetStatement info)
            {
                var xmlData = GetBankStatement(info);
                // A null result or any non-success code goes straight back to the caller, so fetch
                // errors keep their own code and message.
                if (xmlData == null || xmlData.ReturnCode != IntegrationReturnCode.Success)
                {
                    return xmlData;
                }
                List<BankStatement> bankStatements = new List<BankStatement>();
                try
                {
                    var responseObject = IntegrationConvert.JsonToDynamicObject(xmlData.JsonDataTable);

                    if (responseObject == null)
                    {
                        return xmlData;
                    }

                    if (responseObject.RESPONSE != "SUCCESS")
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(responseObject.MESSAGE));
                    }

                    var data = responseObject.Record;

                    // A missing or empty Record returns the raw result with its success code, so
                    // the caller still gets the unconverted payload.
                    if (data == null || data.Count == 0)
                    {
                        return xmlData;
                    }

                    // Record counts as a list when its text contains a bracket; otherwise it is
                    // mapped as one object.
                    if (IntegrationConvert.ToString(data).Contains("["))
                    {
                        foreach (dynamic item in data)
                        {
                            BankStatement bankStatement = new BankStatement();
                            bankStatement.amount = IntegrationConvert.ToDouble(item.AMOUNT);

                            bankStatement.cheque_no = IntegrationConvert.ToString(item.CHEQUENO);
                            // TYPE "CR" gives 1 and any other value, including empty, gives 0,
                            // while the raw TYPE text is kept in type.
                            bankStatement.debit_credit = IntegrationConvert.ToString(item.TYPE) == "CR" ? 1 : 0;
                            bankStatement.remark = IntegrationConvert.ToString(item.REMARKS);
                            // Each record gets a fresh GUID, so fetching the same transaction
                            // twice gives it two different ids.
                            bankStatement.id = Guid.NewGuid().ToString();
                            bankStatement.trans_id = IntegrationConvert.ToString(item.TRANSACTIONID);
                            bankStatement.txn_date = IntegrationConvert.ToString(item.TXNDATE);
                            bankStatement.type = IntegrationConvert.ToString(item.TYPE);
                            bankStatement.value_date = IntegrationConvert.ToString(item.VALUEDATE);
                            bankStatements.Add(bankStatement);
                        }
                    }
                    else
                    {
                        BankStatement bankStatement = new BankStatement();
                        bankStatement.amount = IntegrationConvert.ToDouble(data.AMOUNT);
                        bankStatement.cheque_no = IntegrationConvert.ToString(data.CHEQUENO);
                        bankStatement.debit_credit = IntegrationConvert.ToString(data.TYPE) == "CR" ? 1 : 0;
                        bankStatement.remark = IntegrationConvert.ToString(data.REMARKS);
                        bankStatement.id = Guid.NewGuid().ToString();
                        bankStatement.trans_id = IntegrationConvert.ToString(data.TRANSACTIONID);
                        bankStatement.txn_date = IntegrationConvert.ToString(data.TXNDATE);
                        bankStatement.type = IntegrationConvert.ToString(data.TYPE);
                        bankStatement.value_date = IntegrationConvert.ToString(data.VALUEDATE);
                        bankStatements.Add(bankStatement);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or mapping fields returns an error with the
                    // exception message, and records already built are dropped.
                    return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                }


                // The result object from the fetch is reused, so its success code stays and only
                // the payload is replaced.
                xmlData.JsonDataTable = IntegrationConvert.ClassToJson(bankStatements);


                return xmlData;
            }
        }
    }
}
