/*
 * Declares the data shapes for this integration: an enum of form types, two data-contract classes
 * whose public fields are all marked as serializable members, and an enum naming request kinds. As
 * nested types of a static partial class, other code refers to them through ExpressTDSIntegration.
 */
using System.Net.Mail;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Dynamic;
using System.Data.SqlClient;

using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.DataAnnotations;

using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Configuration;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RestSharp;


namespace Integration
{
    public static partial class ExpressTDSIntegration {

        /// <summary>
        /// Each member's value is the form number in its name, so casting to int gives 24 or 26
        /// rather than 0 and 1.
        /// </summary>
        public enum TDSFormType
        {
            _24Q = 24,
            _26Q = 26,
        }

        /// <summary>
        /// Data-contract serializers read and write only members marked DataMember; with no Name
        /// set, each is keyed by its field name as written, such as mobile_no.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string mobile_no;
            [DataMember]
            public string email;
            [DataMember]
            public string full_name;
            [DataMember]
            public string password;
            [DataMember]
            public string token;
            /// <summary>
            /// Starts false for an instance built with new.
            /// </summary>
            [DataMember]
            public bool already_registered = false;
        }

        /// <summary>
        /// Amounts and rates are doubles, while both dates are plain strings, so nothing here
        /// checks their format.
        /// </summary>
        [DataContract]
        public class TransactionInfo
        {
            [DataMember]
            public string deductor_id;
            [DataMember]
            public string deductee_id;
            [DataMember]
            public string challan_id;
            [DataMember]
            public string return_id;
            [DataMember]
            public string nature_of_payment_id;
            [DataMember]
            public double tds_rate_b100;
            [DataMember]
            public double paid_amtp;
            [DataMember]
            public string payment_date;
            [DataMember]
            public string deduction_date;
            [DataMember]
            public double tds_amtp;
            [DataMember]
            public double surcharge_paid_amtp;
            [DataMember]
            public double education_cess_amtp;
            [DataMember]
            public string deduction_reason;
            [DataMember]
            public string lower_deduction_certificate_no;
        }

        /// <summary>
        /// Members take the default values 0 through 10 in listed order, so inserting one shifts
        /// the number of every later member.
        /// </summary>
        public enum url_type
        {
            SignupOTP,VerifyOTP,Signup,Login,
            Transaction,GetDeductorID,SaveDeductee,ReturnDetail,PaymentDetail,
            GetReturnID,PostReturnID
        }
    }
}
