/*
 * Sends a document's file and sub_type to Razorpay as one-line JSON through postData and turns the
 * reply into an IntegrationRetObject. A blank or unparsable reply gives Error; any reply that
 * parses gives Ok with an empty message, and its fields are never read.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        

		public static IntegrationRetObject UploadDocument(UploadDocumentDetail info, string account_id, string stakeholder_id)
		{

			dynamic  pRequest = new JObject();
			pRequest.file =  info.file;
			// The request's document_type is taken from sub_type, while info.document_type only
			// chooses the endpoint.
			pRequest.document_type = info.sub_type;
			string preqString  = pRequest.ToString(Newtonsoft.Json.Formatting.None);
			// A document_type of 0 goes to the account's documents endpoint; every other value goes
			// to the stakeholder's.
			string jsonResp = postData(info.document_type == 0 ? url_type.UploadDocumentAccount : url_type.UploadDocumentStakeholder, preqString,
				account_id, stakeholder_id, "", "");
			if(string.IsNullOrWhiteSpace(jsonResp))
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Upload Document");
			dynamic Respobj = IntegrationConvert.JsonToDynamicObject(jsonResp);
			if(Respobj == null)
				{
				// Only unparsable replies are logged; blank replies return without logging.
				ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Upload Document Failure : " + jsonResp, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error,
					"unable to cast in response, Response is " + jsonResp);
					}
			IntegrationRetObject objIntegrationRetObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
			return objIntegrationRetObject;

		}
	}
}
