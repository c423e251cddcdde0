/*
 * Builds the endpoint URL string for each Razorpay call type, combining a fixed host or the
 * m_RazorPayGateway base with the identifiers passed in, and returns an empty string for any type
 * it does not map.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Http;
using RestSharp;
using System.Net.Http.Headers;
using Newtonsoft.Json.Serialization;
using System.Web;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        /// <summary>
        /// The dataString, account_id and stakeholder_id arguments are inserted into the URL as
        /// given, and each is used only by the cases that need it.
        /// </summary>
        private static string GetURL(RazorPayIntegration.url_type urltype, string dataString, string account_id, string stakeholder_id) 
		{
			switch (urltype)
			{
				// The IFSC lookup uses its own host, with dataString appended as the final path
				// segment.
				case url_type.GetIFSCDetail:
					return "https://" + "ifsc.razorpay.com/" + dataString;
				case url_type.CreateAccount:
					return "https://api.razorpay.com/v2/accounts";
				case url_type.CreateStakeholder:
					return "https://api.razorpay.com/v2/accounts/" + account_id + "/stakeholders";
				case url_type.AddProduct:
					return "https://api.razorpay.com/v2/accounts/" + account_id + "/products";
				case url_type.UploadDocumentAccount:
					return "https://api.razorpay.com/v2/accounts/" + account_id + "/documents";
				case url_type.UploadDocumentStakeholder:
					return "https://api.razorpay.com/v2/accounts/" + account_id + "/stakeholders/" + stakeholder_id + "/documents";
				case url_type.FetchTermCondition:
					return "https://api.razorpay.com/v2/accounts/" + account_id + "/tnc";
				// This gives the same URL as FetchTermCondition, so the two calls differ only
				// outside this string.
				case url_type.AcceptTermCondition:
					return "https://api.razorpay.com/v2/accounts/" + account_id + "/tnc";
				case url_type.GetAccountStatement:
					// Here account_id is passed as the account_number query value rather than as a
					// path segment.
					return m_RazorPayGateway + "/transactions?account_number=" + account_id;
				case url_type.CreateContact:
					return m_RazorPayGateway + "/contacts";
				case url_type.CreateFundAccount:
					return m_RazorPayGateway + "/fund_accounts";
				case url_type.PayoutAPI:
				// Both payout types post to the same payouts endpoint.
				case url_type.PayoutCompositeAPI:
					return m_RazorPayGateway + "/payouts";
				case url_type.PayoutLink:
					return m_RazorPayGateway + "/payout_links";
				case url_type.GeneratePaymentLink:
					return m_RazorPayGateway + "/payment_links";
				default:
					return string.Empty;
			}
		}

	}

}
