/*
 * Defines the request shape for an ICICI payment transaction as a public-field class nested inside
 * the partial ICICI and BankIntegration classes. It holds no logic; the DataContract and
 * DataMember attributes decide which fields a serializer reads and writes.
 */
using System.Runtime.Serialization;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using RestSharp;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Headers;
using System.Net.Http;

namespace Integration
{
    public static partial class BankIntegration
    {
        #region ICICI
        public static partial class ICICI
        {
            #region Class ICICI_PaymentTransactionRequest
            /// <summary>
            /// DataContract makes serialization opt-in, and Newtonsoft.Json also honours it, so
            /// only fields marked DataMember are written, under their own field names.
            /// </summary>
            [DataContract]
            public class PaymentTransactionRequest
            {
                [DataMember]
                public string corp_id;
                [DataMember]
                public string urn;
                [DataMember]
                public string user_id;
                [DataMember]
                public string debit_account;
                /// <summary>
                /// IsRequired = false is the DataMember default, so these optional-looking fields
                /// behave like the unmarked ones; when the value is absent on input, the field
                /// simply stays null.
                /// </summary>
                [DataMember(IsRequired = false)]
                public string debit_name;
                [DataMember(IsRequired = false)]
                public string debit_address1;
                [DataMember(IsRequired = false)]
                public string debit_address2;
                [DataMember(IsRequired = false)]
                public string debit_address3;
                [DataMember]
                public string credit_account;
                [DataMember]
                public string payee_name;
                [DataMember(IsRequired = false)]
                public string payee_email;
                [DataMember]
                public string ifsc_code;
                [DataMember]
                public string transaction_id;
                /// <summary>
                /// Amount is a double, so it holds a binary floating-point value rather than an
                /// exact decimal.
                /// </summary>
                [DataMember]
                public double amount;
                [DataMember]
                public bool otp_based;
                [DataMember(IsRequired = false)]
                public AbIntegrationType int_type;
                [DataMember]
                public string bank_otp;
                [DataMember(IsRequired = false)]
                public string Agregator;
                [DataMember(IsRequired = false)]
                public string transfer_through;
                [DataMember(IsRequired = false)]
                public string token;
            }
            #endregion Sub Classes
        }
        #endregion ICICI Integration
    }
}
