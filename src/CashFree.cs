/*
 * Wraps a payout gateway's REST endpoints as static calls that each return an
 * IntegrationRetObject. Each public method first calls GetToken with the caller's
 * IntegrationSetup, then builds a JSON body from its arguments and sends it through postData using
 * the bearer token. postData picks the URL, HTTP method and headers from a url_type value and
 * returns the raw reply text. The caller then checks the reply the same way every time: blank
 * text, JSON that does not parse, then a status other than SUCCESS. No token or other state is
 * kept between calls, so every public call costs two HTTP requests.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Linq;
using System.Text;

namespace Integration
{
	public static class CashFree{
		[DataContract]
		public class IntegrationSetup
		{
			[DataMember]
			public string client_secret;
			[DataMember]
			public string client_id;
		}
		[DataContract]
		public class TransferInfo
		{
			[DataMember]
			public string bankAccount;
			[DataMember]
			public string ifsc;
			[DataMember]
			public string beneId;
			[DataMember]
			public double amount;
			[DataMember]
			public string transferId;
			[DataMember]
			public TransferMode transferMode;
			[DataMember]
			public string remarks;
		}
		[DataContract]
		public class AddBeneficieryInfo
		{
			[DataMember]
			public string beneId;
			[DataMember]
			public string name;
			[DataMember]
			public string email;
			[DataMember]
			public string phone;
			[DataMember]
			public string bankAccount;
			[DataMember]
			public string ifsc;
			[DataMember]
			public string vpa;
			[DataMember]
			public string cardNo;
			[DataMember]
			public string address1;
			[DataMember]
			public string address2;
			[DataMember]
			public string city;
			[DataMember]
			public string state;
			[DataMember]
			public string pincode;
		}
		[SmartAssembly.Attributes.Integration.DoNotObfuscateType]
		[SmartAssembly.Attributes.Integration.DoNotObfuscate]
		public enum TransferMode {
			banktransfer,
			upi,
			paytm,
			amazonpay,
			card
		}		
		/// <summary>
		/// Selects the endpoint path in GetURL, and in postData the HTTP method, the headers and
		/// whether values go in the query string or the body.
		/// </summary>
		enum url_type { 
		    GetToken,
			GetBalance,
			Withdrawl,
			AddBeneficiery,
			GetBeneficieryID,
			Transfer
		}
		/// <summary>
		/// Joins the chosen base address with a fixed path, so GetBalance with production true
		/// gives the production base plus "/payout/v1/getBalance". Every current url_type value has
		/// a case, so the empty return below is reached only for a value outside them.
		/// </summary>
		private static string GetURL(url_type urltype, bool production)
		{
			string ret = production ? "https://payout-api.cashfree.com" : "https://payout-gamma.cashfree.com";

			switch (urltype)
			{
				case url_type.GetToken:
					return ret + "/payout/v1/authorize";
				case url_type.GetBalance:
					return ret + "/payout/v1/getBalance";
				case url_type.Withdrawl:
					return ret + "/payout/v1/selfWithdrawal";
				case url_type.AddBeneficiery:
					return ret + "/payout/v1/addBeneficiary";
				case url_type.GetBeneficieryID:
					return ret + "/payout/v1/getBeneId";
				case url_type.Transfer:
					return ret + "/payout/v1/requestTransfer";
			}
			return "";
		}
		/// <summary>
		/// Sends one request and returns the raw response text, the error reply of an error status,
		/// or an empty string on any other failure.
		/// The setup argument is read only for GetToken.
		/// </summary>
		private static string postData(url_type urltype, string dataString, string token, IntegrationSetup setup = null)
		{
		
			// Passes true, so every URL is built on the production base.
			string URL = GetURL(urltype, true);
		
			string Ret = string.Empty;
			System.Net.WebResponse tResponse = null;
			System.IO.Stream reqStream = null;

			try
			{
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				// A GET carries its values in the query string.
				if (urltype == url_type.GetBalance || urltype == url_type.GetBeneficieryID)
					URL += "?" + string.Join("&", JObject.Parse(dataString).Properties().Select(p => p.Name + "=" + Uri.EscapeDataString(IntegrationConvert.ToString(p.Value))));
				// A GetBeneficieryID call with bankAccount "123" and ifsc "X0" reaches this line
				// with "?bankAccount=123&ifsc=X0" on the path. An empty object, as GetBalance
				// sends, leaves just a trailing "?".
				System.Net.WebRequest tRequest = System.Net.WebRequest.Create(URL);
				tRequest.Timeout = 12000000;
				tRequest.ContentType = "application/json";
				// Only the token request sends the client credentials; the other calls send the
				// "Bearer ..." string from GetToken as the Authorization header instead.
				if (urltype == url_type.GetToken)
				{
					tRequest.Method = "POST";
					tRequest.Headers.Add("X-Cf-Signature", "");
					tRequest.Headers.Add("X-Client-Secret", setup.client_secret);
					tRequest.Headers.Add("X-Client-Id", setup.client_id);

				}
				else
					if (urltype == url_type.GetBalance || urltype == url_type.GetBeneficieryID)
				{
					tRequest.Method = "GET";
					tRequest.Headers.Add("Authorization", token);
				}
				else
							if (urltype == url_type.Withdrawl || urltype == url_type.AddBeneficiery || urltype == url_type.Transfer)
				{
					tRequest.Method = "POST";
					tRequest.Headers.Add("Authorization", token);
				}


				// Only the POST calls write a body. ContentLength is the UTF-8 byte count that the
				// writer below writes, so names and addresses outside ASCII fit it.
				if (tRequest.Method == "POST")
				{
					tRequest.ContentLength = Encoding.UTF8.GetByteCount(dataString);
					using (var writer = new StreamWriter(tRequest.GetRequestStream()))
					{
						writer.Write(dataString);
					}
				}

				// The reply body is returned as text with no status check here; each caller parses
				// it and reads its status field.
				Ret = string.Empty;
				using (var sr = new StreamReader(tRequest.GetResponse().GetResponseStream()))
				{
					Ret = sr.ReadToEnd();
				}

				return Ret;
			}
			catch (System.Exception ex)
			{
				// Logs the failure with the URL before trying to read an error reply. If there was
				// no response at all, Ret stays empty and the caller reports a blank response.
				ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), ex, "Cash Free postData: " + URL, "");
				// An error status still carries the gateway's reply, which the callers read as any other.
				WebException webException = ex as WebException;
				if (webException != null && webException.Response != null)
					using (var sr = new StreamReader(webException.Response.GetResponseStream()))
						Ret = sr.ReadToEnd();
			}
			finally
			{
				if (reqStream != null) reqStream.Close();
				if (tResponse != null) tResponse.Close();
			}
			// Reached only from the catch path, so the value is either the error reply text or an
			// empty string.
			return Ret;

		}
	    /// <summary>
	    /// Sends an empty JSON object with the credential headers and, on a SUCCESS reply, returns
	    /// the token in JsonDataTable with "Bearer " in front, ready for use as the Authorization
	    /// header. Every public method calls this first and returns its result unchanged when it
	    /// fails.
	    /// </summary>
	    static IntegrationRetObject GetToken(IntegrationSetup setup)
		{
			string dataString = "";
		
			dynamic json = new JObject();
			dataString = json.ToString(Newtonsoft.Json.Formatting.None);

			string replyString = postData(url_type.GetToken, dataString, "", setup);

			if (string.IsNullOrWhiteSpace(replyString)){
				return  new IntegrationRetObject (IntegrationReturnCode.Error, "Blank Response from Cash Free");
			}

			dynamic reply = IntegrationConvert.JsonToDynamicObject(replyString);
			if (reply == null)
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Get Token Failure : "+replyString, "");
				return new IntegrationRetObject (IntegrationReturnCode.Error, "unable to cast in response, Response is "+replyString);
			}
			// A reply read from an error status comes through here too, so the gateway's own
			// message ends up in the returned error text.
			if (reply.status != "SUCCESS")
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Get Token Failure : "+replyString, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: "+reply.message);
			}
			IntegrationRetObject tokenObject = new IntegrationRetObject (IntegrationReturnCode.Ok, "");
			tokenObject.JsonDataTable = "Bearer " + IntegrationConvert.ToString(reply.data.token);
			return tokenObject;

		}
		/// <summary>
		/// Sends an empty object, so the GET goes out with no query values, and returns
		/// data.balance from the reply in JsonDataTable.
		/// </summary>
		public static IntegrationRetObject GetBalance(IntegrationSetup setup){

			dynamic json = new JObject();


			IntegrationRetObject dres = GetToken (setup);
			if (dres.ReturnCode != IntegrationReturnCode.Ok)
				return  dres;
		
			string token = dres.JsonDataTable;

			// The empty object serializes as "{}", which postData turns into the query string
			// rather than a body.
			string dataString = json.ToString(Newtonsoft.Json.Formatting.None);
			string replyString = postData(url_type.GetBalance, dataString, token);
			if (string.IsNullOrWhiteSpace(replyString)){
				return  new IntegrationRetObject (IntegrationReturnCode.Error, "Blank Response from Cash Free");
			}
			dynamic reply = IntegrationConvert.JsonToDynamicObject(replyString);
			if (reply == null)
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Get Balance Failure : "+replyString, "");
				return new IntegrationRetObject (IntegrationReturnCode.Error, "unable to cast in response, Response is "+replyString);
			}

			if (reply.status != "SUCCESS")
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Get Balance Failure : "+replyString, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: "+reply.message);
			}
			IntegrationRetObject retObject = new IntegrationRetObject (IntegrationReturnCode.Ok, "");
			retObject.JsonDataTable = reply.data.balance;

			return retObject;
		}

		/// <summary>
		/// Posts a self-withdrawal of the given amount; success returns Ok with no data.
		/// </summary>
		public static IntegrationRetObject SelfWithdrawl(string withdrawalId , double amount ,string remarks, IntegrationSetup setup){

			IntegrationRetObject dres = GetToken (setup);
			if (dres.ReturnCode != IntegrationReturnCode.Ok)
				return  dres;

			string token = dres.JsonDataTable;
		
			dynamic json = new JObject();
			json.withdrawalId = withdrawalId;
			json.amount = amount;
			// The remarks go through IntegrationConvert.LeftString with 70, while Transfer sends
			// its remarks as given.
			json.remarks = IntegrationConvert.LeftString(remarks,70);

			string dataString = json.ToString(Newtonsoft.Json.Formatting.None);
			string replyString = postData(url_type.Withdrawl, dataString, token);

			if (string.IsNullOrWhiteSpace(replyString)){
				return  new IntegrationRetObject (IntegrationReturnCode.Error, "Blank Response from Cash Free");
			}

			dynamic reply = IntegrationConvert.JsonToDynamicObject(replyString);
			if (reply == null)
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Withdrawl Failure : "+replyString, "");
				return new IntegrationRetObject (IntegrationReturnCode.Error, "unable to cast in response, Response is "+replyString);
			}

			if (reply.status != "SUCCESS")
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Withdrawl Failure : "+replyString, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: "+reply.message);
			}
			IntegrationRetObject retObject = new IntegrationRetObject (IntegrationReturnCode.Ok, "");

			return retObject;
		}
		/// <summary>
		/// Registers a beneficiary from every AddBeneficieryInfo field; success returns Ok with no
		/// data, so the caller keeps its own beneId.
		/// </summary>
		public static IntegrationRetObject AddBeneficiery(AddBeneficieryInfo info, IntegrationSetup setup){

			IntegrationRetObject dres = GetToken (setup);
			if (dres.ReturnCode != IntegrationReturnCode.Ok)
				return  dres;

			string token = dres.JsonDataTable;

			dynamic json = new JObject();
			json.beneId = info.beneId;
			json.name = info.name;
			json.email = info.email;
			json.phone = info.phone;
			json.bankAccount = info.bankAccount;
			json.ifsc = info.ifsc;
			json.vpa = info.vpa;
			json.cardNo = info.cardNo;
			json.address1 = info.address1;
			json.address2 = info.address2;
			json.city = info.city;
			json.state = info.state;
			json.pincode = info.pincode;

			string dataString = json.ToString(Newtonsoft.Json.Formatting.None);
			string replyString = postData(url_type.AddBeneficiery, dataString, token);;

			if (string.IsNullOrWhiteSpace(replyString)){
				// This blank-reply message names the operation, unlike the other methods, which
				// all say "Blank Response from Cash Free".
				return  new IntegrationRetObject (IntegrationReturnCode.Error, "Blank Response from Add Beneficiery");
			}

			dynamic reply = IntegrationConvert.JsonToDynamicObject(replyString);
			if (reply == null)
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Add Beneficiery Failure : "+replyString, "");
				return new IntegrationRetObject (IntegrationReturnCode.Error, "unable to cast in response, Response is "+replyString);
			}

			if (reply.status != "SUCCESS")
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Add Beneficiery Failure : "+replyString, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: "+reply.message);
			}
			IntegrationRetObject retObject = new IntegrationRetObject (IntegrationReturnCode.Ok, "");

			return retObject;
		}
		/// <summary>
		/// Looks up the beneficiary id for an account and IFSC pair through a GET, and returns
		/// data.beneId in JsonDataTable.
		/// </summary>
		public static IntegrationRetObject GetBeneficieryID(string bankAccount, string ifsc, IntegrationSetup setup){

			IntegrationRetObject dres = GetToken (setup);
			if (dres.ReturnCode != IntegrationReturnCode.Ok)
				return  dres;

			string token = dres.JsonDataTable;

			dynamic json = new JObject();
			json.bankAccount = bankAccount;
			json.ifsc = ifsc;

			string dataString = json.ToString(Newtonsoft.Json.Formatting.None);
			string replyString = postData(url_type.GetBeneficieryID, dataString, token);

			if (string.IsNullOrWhiteSpace(replyString)){
				return  new IntegrationRetObject (IntegrationReturnCode.Error, "Blank Response from Cash Free");
			}

			dynamic reply = IntegrationConvert.JsonToDynamicObject(replyString);
			if (reply == null)
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Get Beneficiery ID Failure : "+replyString, "");
				return new IntegrationRetObject (IntegrationReturnCode.Error, "unable to cast in response, Response is "+replyString);
			}

			if (reply.status != "SUCCESS")
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Get Beneficiery ID Failure : "+replyString, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: "+reply.message);
			}
			IntegrationRetObject retObject = new IntegrationRetObject (IntegrationReturnCode.Ok, "");
			retObject.JsonDataTable = reply.data.beneId;

			return retObject;
		}
		/// <summary>
		/// Posts a transfer request carrying both the bank details and the beneId, then returns the
		/// reply's data object re-serialized by IntegrationConvert.ClassToJson in JsonDataTable.
		/// </summary>
		public static IntegrationRetObject Transfer(TransferInfo info, IntegrationSetup setup){

			IntegrationRetObject dres = GetToken (setup);
			if (dres.ReturnCode != IntegrationReturnCode.Ok)
				return  dres;

			string token = dres.JsonDataTable;

			dynamic json = new JObject();
			json.bankAccount = info.bankAccount;
			json.ifsc = info.ifsc;
			json.beneId = info.beneId;
			// The double goes out as a JSON number, so 150.5 is sent as 150.5, not as a string.
			json.amount = info.amount;
			json.transferId = info.transferId;
			// Converted to the enum name, because the enum itself would be written as its number.
			json.transferMode = info.transferMode.ToString();
			json.remarks = info.remarks;


			string dataString = json.ToString(Newtonsoft.Json.Formatting.None);

			string replyString = postData(url_type.Transfer, dataString, token);;

			if (string.IsNullOrWhiteSpace(replyString)){
				return  new IntegrationRetObject (IntegrationReturnCode.Error, "Blank Response from Cash Free");
			}

			dynamic reply = IntegrationConvert.JsonToDynamicObject(replyString);
			if (reply == null)
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Transfer Failure : "+replyString, "");
				return new IntegrationRetObject (IntegrationReturnCode.Error, "unable to cast in response, Response is "+replyString);
			}

			// Any status other than SUCCESS is an error here, so a reply whose status is, say,
			// PENDING also comes back as Error, carrying the reply's message.
			if (reply.status != "SUCCESS")
			{
			    ABLogger.LogException (System.Reflection.MethodBase.GetCurrentMethod(), null, "Cash Free Transfer Failure : "+replyString, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: "+reply.message);
			}
			IntegrationRetObject retObject = new IntegrationRetObject (IntegrationReturnCode.Ok, "");
			retObject.JsonDataTable = IntegrationConvert.ClassToJson (reply.data);

			return retObject;
		}

	}
}
