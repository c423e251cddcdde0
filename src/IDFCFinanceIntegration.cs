/*
 * Fetches a delivery-order record from a remote finance endpoint for a dealer by DO number.
 * GetOrderRequest fills a RequestInfo from the setup and the DO number, serializes it to JSON and
 * sends it twice through postData under two service names. The first reply is parsed into
 * RequestResponse. Only status.recordId is read from the second reply. postData handles the HTTP
 * side: Basic authentication from the setup, fixed headers, and an empty string for any
 * WebException. The result carries the first reply, re-serialized, plus that recordId.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Integration
{	
	public static class IDFCFinanceIntegration
	{
		#region Dataclass - Integration Setup

		[DataContract]
		public class IntegrationSetup
		{
			[DataMember]
			public string dealer_name;
			[DataMember]
			public string user_name;
			[DataMember]
			public string password;
			[DataMember]
			public bool is_production;
		}

		#endregion

		#region Integration URL

		enum url_type
		{
			DORequest = 0
		}

			/// <summary>
			/// Maps a url_type to its endpoint address. Any value without a case gives an empty
			/// string.
			/// </summary>
			private static string GetURL (url_type urltype, bool production)
			{
				switch(urltype)
				{
					case url_type.DORequest:
						return "https://prod.appapi.idfcfirstbank.com:65515/api/1.0/exp/idfc/inbound";
					default:
						return "";
				}
			}
			
		#endregion Integration URL

		#region URL POST

		/// <summary>
		/// Sends dataString as a UTF-8 JSON POST with the given svc_name header and returns the
		/// response body as text. A WebException is logged and turns into an empty string. Other
		/// exception types are not caught and reach the caller.
		/// </summary>
		public static string postData(string dataString, IntegrationSetup setup, string svc_name)
		{
			string url = GetURL(url_type.DORequest, setup.is_production);
			string strRetBody = String.Empty;
			WebResponse objW = null;
			Stream sw = null;
			
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(dataString);
				WebRequest objRequest = System.Net.WebRequest.Create(url);

				// WebRequest.Timeout is in milliseconds, so 12000000 allows 12000 seconds, which
				// is 200 minutes, before the request fails.
				objRequest.Timeout = 12000000;
				objRequest.ContentType = "application/json; charset=UTF-8";
				objRequest.Method = "POST";
				// Uses the encoded byte count, not the string length. A character that takes
				// several UTF-8 bytes would otherwise make the declared length too short.
				objRequest.ContentLength = bytes.Length;

				// Standard HTTP Basic scheme: "user:password" is UTF-8 encoded and then base64
				// encoded into the Authorization header.
				string userNamePass = setup.user_name + ":" + setup.password;

				objRequest.Headers.Add("Authorization", "Basic " + IntegrationConvert.ToBase64String(Encoding.UTF8.GetBytes(userNamePass)));
				objRequest.Headers.Add("svc_name", svc_name);
				objRequest.Headers.Add("environment", "CDPROD");

				// The body must be written and the stream closed before GetResponse. The request
				// is only completed once the body has been sent.
				sw = objRequest.GetRequestStream();
				sw.Write(bytes, 0, bytes.Length);
				sw.Close();

				// For HTTP requests, GetResponse throws WebException on error status codes. Those
				// replies therefore never reach the reader below and end in the catch block.
				objW = objRequest.GetResponse();
				
				if (objW != null) 
				{						
					using (StreamReader sr = new StreamReader(objW.GetResponseStream()))
						strRetBody = sr.ReadToEnd();
				}

			} 
			catch (WebException lex) 
			{
				// Insert Log
				ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Corvane : Exception: " + url + " " + lex.Message + ", Ex.Data: " + lex.Data.ToString(), "TP_INVOICE_");
			}
			finally 
			{
				// sw is normally closed right after writing. This second Close covers an exception
				// thrown during the write, and closing an already closed stream does no harm.
				if (sw != null) 
					sw.Close();

				if (objW != null) 
					objW.Close();
			}

			// Stays empty if the response had no body or a WebException was caught, so callers
			// cannot tell those cases apart.
			return strRetBody;
		}

		#endregion URL POST

		#region Dataclass - RequestInfo

		/// <summary>
		/// JSON body sent on both calls in GetOrderRequest. Only the dealer name and the DO number
		/// carry values there; the other fields are sent as empty strings.
		/// </summary>
		[DataContract]
		public class RequestInfo
		{
            [DataMember]
            public string requestHeaderSource; //DealerName from setup
            [DataMember]
            public string DealerName; //DealerName from setup
            [DataMember]
            public string Invoice_No;
			[DataMember]
            public string Invoice_Date;
			[DataMember]
			public string DO_No;
			[DataMember]
            public string Mobile_No;
        }
		#endregion Dataclass - Request Info

		#region Dataclass Response

		public class RequestResponseStatusError
		{
			[DataMember]
			public string errorDescription;
			[DataMember]
			public string errorCode;
		}

		public class RequestResponseStatus
		{
			[DataMember]
			public string responseMessage;
			[DataMember]
			public string responseCode;
			[DataMember]
			public string recordId;
			public List<RequestResponseStatusError> errors;
		}

		public class RequestResponseLoan 
		{
			[DataMember]
			public double Tenure_Var;
			[DataMember]
			public double Tenure;
			[DataMember]
			public double Subvention;
			[DataMember]
			public string State;
			[DataMember]
			public string SchemeName;
			[DataMember]
			public double ROI_Var;
			[DataMember]
			public string ResiAddress3;

			[DataMember]
			public string ResiAddress2;
			[DataMember]
			public string ResiAddress1;
			[DataMember]
			public string ProductType;
			[DataMember]
			public double ProductDownPayment;
			[DataMember]
			public string Product_Var;
			[DataMember]
			public string Product;
			[DataMember]
			public double ProcessingFee;
			[DataMember]
			public string Pincode;
			[DataMember]
			public double Other_Charges;
			[DataMember]
			public double OpeningPOS_Var;
			[DataMember]
			public int NumAdvTenure;
			[DataMember]
			public double NetDisbursement;
			[DataMember]
			public double Net_Loan_Amount;
			[DataMember]
			public int MOPID;
			[DataMember]
			public string Model_Var;
			[DataMember]
			public string MobileNo;
			[DataMember]
			public double MFRSubvention;
			[DataMember]
			public double Margin_Money;
			[DataMember]
			public string Landmark;
			[DataMember]
			public double InsurancePremAMTD_Var;
			[DataMember]
			public string IMEI_Var;
			[DataMember]
			public double IHO_Var;
			[DataMember]
			public string guId;
			[DataMember]
			public double Gross_Loan_Amount;
			[DataMember]
			public double FGExtendedWarrantyE_Var;
			[DataMember]
			public double EMIForCustomer_Var;
			[DataMember]
			public string Email_Id;
			[DataMember]
			public double DownPayTodealer_Var;
			[DataMember]
			public string DOStatus;
			[DataMember]
			public string DONumber;
			[DataMember]
			public string DealID;
			[DataMember]
			public string DealerName;
			[DataMember]
			public string Dealer_Code;
			[DataMember]
			public double DBD_Var;
			[DataMember]
			public double DBD;
			[DataMember]
			public string DANumber_Var;
			[DataMember]
			public double CV_Var;
			[DataMember]
			public string CustomerName;
			[DataMember]
			public double Customer_Down_Payment;
			[DataMember]
			public string CreatedDate;
			[DataMember]
			public double CostOfProduct;
			[DataMember]
			public string City;
			[DataMember]
			public double BuyCardFeeF_Var;
			[DataMember]
			public string Brand;
			[DataMember]
			public double AssetQuantity;
			[DataMember]
			public string AssetCategory;
			[DataMember]
			public double AdvanceEMI;
		}

		/// <summary>
		/// Shape expected for the reply to the first call. loanDetails and status are nested
		/// objects.
		/// </summary>
		public class RequestResponse 
		{
			[DataMember]
			public string VANnumber;
			[DataMember]
			public RequestResponseStatus status;
			[DataMember]
			public string SFDCID;
			[DataMember]
			public string parentLoanID;
			[DataMember]
			public RequestResponseLoan loanDetails;
			[DataMember]
			public string Alternate_Mobile_No;
		}

		#endregion Dataclass Response

		/// <summary>
		/// Any empty reply or a first reply that cannot be parsed stops with an Error result before
		/// later steps run. A successful result needs both calls to return a body.
		/// </summary>
		public static IntegrationRetObject GetOrderRequest (IntegrationSetup setup, string do_no)
		{
			string dataStributedRequestInfo = "";
			string dataStributedOrderConfirmation = "";

			// Form data string
			RequestInfo d_info = new RequestInfo();

			d_info.requestHeaderSource = setup.dealer_name;
			d_info.DealerName = setup.dealer_name;
			d_info.Invoice_No = "";
			d_info.Invoice_Date = "";
			d_info.DO_No = do_no;
			d_info.Mobile_No = "";

			// Appending to an empty string here is the same as assigning the JSON.
			dataStributedRequestInfo += IntegrationConvert.ClassToJson(d_info);

			string info_response = IDFCFinanceIntegration.postData(dataStributedRequestInfo, setup, "PartnerDealer");
			
			// postData returns an empty string both when the reply body is empty and when an
			// WebException was caught, so both cases end up as "Blank Response".
			if (info_response == "")
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");

			// The as cast yields null when conversion does not produce a RequestResponse. That
			// case is handled just below.
			RequestResponse requestResponse = IntegrationConvert.JsonToClass(typeof(RequestResponse), info_response) as RequestResponse;

			if (requestResponse == null)
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast the response");

			// Serializes the same unchanged d_info again. The second call differs from the first
			// only in its svc_name header.
			dataStributedOrderConfirmation += IntegrationConvert.ClassToJson(d_info);

			string order_response = IDFCFinanceIntegration.postData(dataStributedOrderConfirmation, setup, "PARTNERDEALERCONFIRMATION");
			
			if (order_response == "")
				return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");

			// Parsed dynamically because only status.recordId is needed from this reply.
			dynamic order_response_obj = IntegrationConvert.JsonToDynamicObject(order_response);

			string status_error_message = "";

			// Short-circuit evaluation matters here. Each member is read only after its parent has
			// been checked for null, so a reply without status leaves the message empty instead of
			// throwing.
			if ((order_response_obj != null) && (order_response_obj.status != null) && (order_response_obj.status.recordId != null))
			{
				status_error_message = IntegrationConvert.ToString(order_response_obj.status.recordId);
			}

			// The result is Ok even when no recordId was found. In that case JsonDataTableExtn is
			// an empty string.
			IntegrationRetObject retObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
			// Holds the first reply, re-serialized from the parsed object, not the raw
			// confirmation reply.
			retObj.JsonDataTable = IntegrationConvert.ClassToJson(requestResponse); 
			retObj.JsonDataTableExtn = status_error_message ;
			return retObj;
		}
	}
}
