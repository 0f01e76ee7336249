/*
 * Sends the PayPal order and buyer ids to the web server as a receipt check and reports the
 * server's verdict, with the whole response as payload. Request queues the call.
 * IAPPayPalVerifyResult handles the reply, and failures of the call itself go to the inherited
 * ErrorCallback.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.IAP;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Asks the account server whether a PayPal order has been paid; the gems are then credited by
	/// the server.
	/// </summary>
	public class IAPPayPalVerifyOperation : BaseOperation
	{
		public IAPPayPalVerifyOperation (ServerManager parent) : base (parent)
		{
		}

		public long OrderId { get; set; }

		public long BuyerId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("IAPPayPalVerifyOperation::Request");
			IAPValidatReceiptRequest request = new IAPValidatReceiptRequest ();
			request.BuyerId = BuyerId;
			// OrderId travels as the request's OrderNo. The generic receipt request is reused, and
			// Platform marks it as PayPal.
			request.OrderNo = OrderId;
			request.Platform = IAPPlatforms.PAYPAL;
			Manager.WebClient.QueueRequest<IAPValidatReceiptRequest, IAPValidateReceiptResponse> ("IAPValidatReceiptRequest", request, IAPPayPalVerifyResult, ErrorCallback);
		}

		void IAPPayPalVerifyResult (GenericWebResponse response)
		{
			IAPValidateReceiptResponse r = response.Object as IAPValidateReceiptResponse;
			Logger.Debug ("IAPPayPalVerifyOperation::IAPPayPalVerifyResult:" + r.Result);
			Response (r.Result, r);
		}
	}
}
