/*
 * Declares the data shapes and fixed settings that one part of the static partial class
 * RazorPayIntegration uses for payment links, product catalogs, merchant onboarding and payouts.
 * Most classes carry [DataContract] with [DataMember] on each field, so a
 * DataContractJsonSerializer writes and reads only those marked fields, with each field name used
 * unchanged as the JSON key. The product classes have no such attributes and map every public
 * property by its name. Request objects nest other objects from this file: PaymentLinkInfo holds a
 * customer and a notify object, and PayoutLinkDetail holds a ContactDetail. No class here performs
 * a call or keeps shared state beyond the static readonly strings.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Web;

using Integration;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RestSharp;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        /// <summary>
        /// The address has no trailing slash, so any path joined to it must bring its own leading
        /// slash.
        /// </summary>
        public static readonly string m_RazorPayGateway = @"https://api.razorpay.com/v1";

        /// <summary>
        /// The key strings come as test and production pairs. Being static readonly, they are fixed
        /// at type initialization, so changing any of them means rebuilding.
        /// </summary>
        public static readonly string mTestAPIKey = @"<TEST_API_KEY>";
        public static readonly string mTestSecretKey = @"<TEST_SECRET_KEY>";
        public static readonly string mProdAPIKey = @"<PROD_API_KEY>";
        public static readonly string mProdSecretKey = @"<PROD_SECRET_KEY>";

        #region Payment_Links

        #region Structures
        /// <summary>
        /// Only the three [DataMember] fields are serialized, and their names become the JSON keys
        /// inside the "customer" object of a PaymentLinkInfo.
        /// </summary>
        [DataContract]
        public class PaymentLinkInfo_customer
        {
            [DataMember]
            public string customer_name;

            [DataMember]
            public string customer_mobile;

            [DataMember]
            public string customer_email;

            public PaymentLinkInfo_customer()
            {
            }
        }

        /// <summary>
        /// The two flags are serialized as JSON booleans under "notify". Both default to false, so
        /// nothing is switched on unless a caller sets it.
        /// </summary>
        [DataContract]
        public class PaymentLinkInfo_notification
        {
            [DataMember]
            public bool sms;

            [DataMember]
            public bool email;

            public PaymentLinkInfo_notification()
            {
            }
        }
        /// <summary>
        /// Request body for a payment link. With no Name given on any [DataMember], each field name
        /// such as callback_url is sent exactly as spelled.
        /// </summary>
        [DataContract]
        public class PaymentLinkInfo
        {
            /// <summary>
            /// As an example, 50000 paise is 500 rupees. An int caps the amount at 2,147,483,647
            /// paise, about 21.47 million rupees.
            /// </summary>
            [DataMember]
            public int amount;  // amount in paise

            [DataMember]
            public string description;

            [DataMember]
            public string callback_url;

            [DataMember]
            public string callback_method;

            [DataMember]
            public string reference_id;

            /// <summary>
            /// The constructor creates this object, so callers can set customer.customer_name and
            /// similar fields without first checking for null.
            /// </summary>
            [DataMember]
            public PaymentLinkInfo_customer customer;

            [DataMember]
            public PaymentLinkInfo_notification notify;

            /// <summary>
            /// DataContractJsonSerializer does not run constructors when deserializing. A
            /// PaymentLinkInfo read from JSON keeps callback_method "POST" and non-null nested
            /// objects only if the JSON itself contains them.
            /// </summary>
            public PaymentLinkInfo()
            {
                this.customer = new PaymentLinkInfo_customer();
                this.notify = new PaymentLinkInfo_notification();

                // This is a default only; a caller may overwrite it after construction.
                callback_method = "POST";
            }
        }
        #endregion

        /// <summary>
        /// Carries no serializer attributes, so it is a plain holder of public fields. Success and
        /// ErrorMessage sit beside the id, order_id and short_url values in the same object.
        /// </summary>
        public class LinkResponse
        {
            public bool   Success;     // indicates whether the Payment Link is created successfully
            public string ErrorMessage;

            public string id;          //"plink_EZzl4PD6VomFW3",  
            public string order_id;    //"order_EZzlBBLotm7nqS",  
            public string short_url;   // "https://rzp.io/l/4NaQX5i"
        }
        #endregion

        #region Products

        /// <summary>
        /// Properties without attributes map to JSON keys of the same name. The mixed object,
        /// string and nullable types let id-like values and optional fields hold whatever shape
        /// arrives.
        /// </summary>
        public class VariantInfo
        {
            public VariantInfo()
            {
            }

            /// <summary>
            /// Sets only eight properties. All others keep their defaults: position 0, grams null,
            /// taxable and requires_shipping false, weight 0.0 and every other string null.
            /// </summary>
            public VariantInfo(object id, object product_id, string title, string price, string sku, string option1, string option2, int inventory_quantity)
            {
                this.id = id;
                this.product_id = product_id;
                this.title = title;
                this.price = price;
                this.sku = sku;
                this.option1 = option1;
                this.option2 = option2;
                this.inventory_quantity = inventory_quantity;
            }

            /// <summary>
            /// Typed as object, so a numeric id and a string id both fit without conversion.
            /// </summary>
            public object id { get; set; }
            public object product_id { get; set; }
            public string title { get; set; }
            /// <summary>
            /// Price is kept as text, so any arithmetic on it needs an explicit parse first.
            /// </summary>
            public string price { get; set; }
            public string sku { get; set; }
            public int position { get; set; }
            /// <summary>
            /// Nullable, so a missing weight in grams stays distinct from a stated zero.
            /// </summary>
            public int? grams { get; set; }
            public string inventory_policy { get; set; }
            public object compare_at_price { get; set; }
            public string fulfillment_service { get; set; }
            public string inventory_management { get; set; }
            public string option1 { get; set; }
            public string option2 { get; set; }
            public object option3 { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
            public bool taxable { get; set; }
            public string barcode { get; set; }
            public object image_id { get; set; }
            public int inventory_quantity { get; set; }
            public double weight { get; set; }
            public string weight_unit { get; set; }
            public int old_inventory_quantity { get; set; }
            public bool requires_shipping { get; set; }
        }

        /// <summary>
        /// The values list stays null until assigned; code that enumerates it must handle null.
        /// </summary>
        public class PayOption
        {
            public object id { get; set; }
            public object product_id { get; set; }
            public string name { get; set; }
            public int position { get; set; }
            public List<string> values { get; set; }
        }

        /// <summary>
        /// PayImage and RazorPayImage2 declare the same seven properties, so one JSON image object
        /// fits either type.
        /// </summary>
        public class PayImage
        {
            public object id { get; set; }
            public object product_id { get; set; }
            public int position { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
            public string src { get; set; }
            public List<object> variant_ids { get; set; }
        }

        public class RazorPayImage2
        {
            public object id { get; set; }
            public object product_id { get; set; }
            public int position { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
            public string src { get; set; }
            public List<object> variant_ids { get; set; }
        }

        /// <summary>
        /// The variants, options and images lists stay null until filled, while image holds a
        /// single image object.
        /// </summary>
        public class PayProduct
        {
            public object id { get; set; }
            public string title { get; set; }
            public string body_html { get; set; }
            public string vendor { get; set; }
            public string product_type { get; set; }
            public string created_at { get; set; }
            public string handle { get; set; }
            public string updated_at { get; set; }
            public string published_at { get; set; }
            public string template_suffix { get; set; }
            public string published_scope { get; set; }
            public string tags { get; set; }
            public List<VariantInfo> variants { get; set; }
            public List<PayOption> options { get; set; }
            public List<PayImage> images { get; set; }
            public RazorPayImage2 image { get; set; }
        }

        /// <summary>
        /// Wraps the product list under the key "products", matching a JSON body shaped as
        /// {"products": [...]}.
        /// </summary>
        public class RootObject
        {
            public List<PayProduct> products { get; set; }
        }
        #endregion

        #region Customer_Onboarding

        #region Structures
        /// <summary>
        /// Upper-case field names are the JSON keys as written. DataContractJsonSerializer matches
        /// keys case-sensitively, so lower-case keys would leave these fields unset.
        /// </summary>
        [DataContract]
        public class IFSCDetail
        {
            [DataMember]
            public string SWIFT;
            [DataMember]
            public string CENTRE;
            /// <summary>
            /// The RTGS, IMPS, NEFT and UPI flags are booleans and default to false when absent.
            /// </summary>
            [DataMember]
            public bool RTGS;
            [DataMember]
            public bool IMPS;
            [DataMember]
            public string ADDRESS;
            [DataMember]
            public string STATE;
            [DataMember]
            public string CONTACT;
            [DataMember]
            public string DISTRICT;
            [DataMember]
            public string MICR;
            [DataMember]
            public string CITY;
            [DataMember]
            public bool NEFT;
            [DataMember]
            public string BRANCH;
            [DataMember]
            public bool UPI;
            [DataMember]
            public string BANK;
            [DataMember]
            public string BANKCODE;
            [DataMember]
            public string IFSC;
        }

        /// <summary>
        /// Integration Setup
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            /// <summary>
            /// All four values are plain strings serialized under these exact names.
            /// </summary>
            [DataMember]
            public string merchant_id;      //unique merchant id 

            [DataMember]
            public string api_key;          //api key which was passed in javascript button while making an order or subscription.
            [DataMember]
            public string secret_api_key;   //secret api key

            [DataMember]
            public string bank_id;          //bank acount id of merchat.
        }
        /// <summary>
        /// Counts are ints, while the amounts are doubles in rupees, unlike the paise ints
        /// elsewhere in this file. For example, 12345 paise becomes 123.45 here after dividing by
        /// 100.
        /// </summary>
        [DataContract]
        public class StatsticsInfo
        {
            #region Payment Link
            [DataMember]
            public int    LinkGenerated_Count;         // count of links created
            [DataMember]
            public double LinkGenerated_Amount;        // amount of links created in rupees
            /// <summary>
            /// The _MTD and _YTD pairs sit beside the unsuffixed totals as separate fields. Nothing
            /// in the class derives one from another.
            /// </summary>
            [DataMember]
            public int    LinkGenerated_Count_MTD;     // count of links created
            [DataMember]
            public double LinkGenerated_Amount_MTD;    // amount of links created in rupees
            [DataMember]
            public int    LinkGenerated_Count_YTD;     // count of links created
            [DataMember]
            public double LinkGenerated_Amount_YTD;    // amount of links created in rupees

            [DataMember]
            public int    LinkPaid_Count;           // count of payment links paid for
            [DataMember]
            public double LinkPaid_Amount;          // amount of payment links paid for in rupees
            [DataMember]
            public int    LinkPaid_Count_MTD;       // count of payment links paid for
            [DataMember]
            public double LinkPaid_Amount_MTD;      // amount of payment links paid for in rupees
            [DataMember]
            public int    LinkPaid_Count_YTD;       // count of payment links paid for
            [DataMember]
            public double LinkPaid_Amount_YTD;      // amount of payment links paid for in rupees

            #endregion
        }
        #endregion

        #region RazorPay Integration APIs
		
		/// <summary>
		/// A flat set of string fields. Address parts and tax identifiers are all kept as text,
		/// with nothing validated in this class.
		/// </summary>
		[DataContract]
		public class AccountsDetail
		{
			[DataMember]
			public string legal_business_name;
			
			[DataMember]
			public string email;
			
			[DataMember]
			public string phone;
			
			[DataMember]
			public string business_type;
			
			[DataMember]
			public string category;
			
			[DataMember]
			public string subcategory;
			
			[DataMember]
			public string street1;
			
			[DataMember]
			public string street2;
			
			[DataMember]
			public string city;
			
			[DataMember]
			public string state;
			
			[DataMember]
			public string postal_code;
			
			[DataMember]
			public string country;
			
			[DataMember]
			public string pan;
			
			[DataMember]
			public string gst;
			
			[DataMember]
			public string cin;
			
			[DataMember]
			public string description;
		}

		/// <summary>
		/// Two booleans select which products are requested. Both are false unless set.
		/// </summary>
		[DataContract]
		public class ProductDetail
		{
			[DataMember]
			public bool payment_gateway;
						
			[DataMember]
			public bool payment_link;
		}

		[DataContract]
		public class StakeholderDetail
		{
			[DataMember]
			public string name;
			
			[DataMember]
			public string email;
			
			[DataMember]
			public string phone;
			
			[DataMember]
			public string pan;
		}

		/// <summary>
		/// document_type is typed as DocumentType, so its JSON form follows that type's own
		/// serialization rules rather than a string chosen here.
		/// </summary>
		[DataContract]
		public class UploadDocumentDetail
		{
			[DataMember]
			public DocumentType document_type;
			
			[DataMember]
			public string sub_type;
			
			/// <summary>
			/// Holds the file content as a string. Converting a binary document to text happens
			/// outside this class.
			/// </summary>
			[DataMember]
			public string file;
		}

		/// <summary>
		/// accepted defaults to false, so a freshly built object reports the terms as not accepted.
		/// </summary>
		[DataContract]
		public class FetchTermConditionDetail
		{
			[DataMember]
			public string terms;
			
			[DataMember]
			public string privacy;
			
			[DataMember]
			public string agreement;
			
			[DataMember]
			public bool accepted;
		}
		#endregion
        #endregion

        #region Payouts	
		#region Structures
		/// <summary>
		/// type uses ContactType, and reference_id is a free string serialized under that name.
		/// </summary>
		[DataContract]
        public class ContactDetail
        {
            [DataMember]
            public string name;

            [DataMember]
            public string email;

            [DataMember]
            public string phone;

            [DataMember]
            public ContactType type;

            [DataMember]
            public string reference_id;
        }

        /// <summary>
        /// contact_id links this fund account to a contact. account_no and ifsc are kept as
        /// strings, so leading zeros survive.
        /// </summary>
        [DataContract]
        public class FundAccountDetail
        {
            [DataMember]
            public string contact_id;

            [DataMember]
            public FundAccountType account_type;

            [DataMember]
            public string name;

            [DataMember]
            public string account_no;

            [DataMember]
            public string ifsc;
        }
		#endregion

		#region RazorPay Integration APIs

		/// <summary>
		/// amount_in_paisa is an int count of the smallest currency unit. For example, 150000 means
		/// 1500.00 in the chosen currency.
		/// </summary>
		[DataContract]
		public class PayoutDetail
		{
			[DataMember]
			public string account_number;
			
			[DataMember]
			public string fund_account_id;
			
			[DataMember]
			public int amount_in_paisa;
			
			[DataMember]
			public string currency;
			
			/// <summary>
			/// mode and purpose use PayoutMode and PayoutPurpose, so their JSON form depends on
			/// those types.
			/// </summary>
			[DataMember]
			public PayoutMode mode;
			
			[DataMember]
			public PayoutPurpose purpose;
			
			[DataMember]
			public string reference_id;
			
			[DataMember]
			public string narration;
		}

		/// <summary>
		/// Tax figures are doubles, while ass_month and ass_year are ints.
		/// </summary>
		[DataContract]
		public class PayoutTDSDetail
		{
			[DataMember]
			public PayoutTDSTaxFor tax_for;
			
			[DataMember]
			public PayoutTDSTaxType tax_type;
			
			[DataMember]
			public int ass_month;
			
			[DataMember]
			public int ass_year;
			
			[DataMember]
			public double tax_amount;
			
			[DataMember]
			public double interest;
			
			[DataMember]
			public double surcharge;
			
			[DataMember]
			public double edu_cess;
			
			[DataMember]
			public double fees;
			
			[DataMember]
			public double penalty;
			
			[DataMember]
			public PayoutTDSPenaltyCode penalty_code;
							
			[DataMember]
			public double other;
			
			/// <summary>
			/// A plain field. Nothing in this class sums the other amounts into it, so whoever
			/// fills the object must set it consistently.
			/// </summary>
			[DataMember]
			public double total_amount;
		}

		/// <summary>
		/// Nests a full ContactDetail instead of a contact id. That object is serialized inline and
		/// is null unless assigned.
		/// </summary>
		[DataContract]
		public class PayoutLinkDetail
		{
			[DataMember]
			public string account_number;
			
			[DataMember]
			public ContactDetail contact;
			
			/// <summary>
			/// Same paise convention as PayoutDetail. For example, 2500 is 25.00, and the int
			/// limits it to 2,147,483,647.
			/// </summary>
			[DataMember]
			public int amount_in_paisa;
			
			[DataMember]
			public string currency;
			
			[DataMember]
			public PayoutPurpose purpose;
			
			[DataMember]
			public string description;
			
			[DataMember]
			public string receipt_no;
		}
		#endregion
		#endregion
	}
}
