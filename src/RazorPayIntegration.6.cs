/*
 * Creates a product on Razorpay for the given account and turns the reply into an
 * IntegrationRetObject, with Success carrying the new id and Error carrying a message. A blank
 * reply, an unparsable reply or a reply without an id each return Error, and the last two are
 * logged first.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
//our namespace

namespace Integration
{
	public static partial class RazorPayIntegration
	{

		public static IntegrationRetObject AddProduct(string product_name , string account_id)
		{
            dynamic p = new JObject();
            p.product_name = product_name;
            // Builds compact JSON holding only the name, for example {"product_name":"Gold"} when
            // product_name is "Gold".
            string plan_data = p.ToString(Newtonsoft.Json.Formatting.None);
            string result = postData(url_type.AddProduct, plan_data, account_id, "", "", "");
            if (string.IsNullOrWhiteSpace(result))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Add Product");

            dynamic result_obj = IntegrationConvert.JsonToDynamicObject(result);
            if (result_obj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Razorpay Add Product Failure : " + result, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is "+result);
            }
            // A reply that parses but has no id counts as failure, and its description is
            // preferred over the raw reply text as the error message.
            if (result_obj.id == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Razorpay Add Product Failure : " + result, "");
                if (result_obj.description != null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(result_obj.description));
                else
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);
            }
            return new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(result_obj.id));
        }
	}
}
