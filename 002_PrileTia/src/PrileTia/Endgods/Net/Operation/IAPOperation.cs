using PrileTia.Endgods.IAP;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Preference;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Buys an in-app product from the store (Unibill), then has the account server check the
	/// store's receipt and credit the purchase; the payload is the server's answer. A bought
	/// product whose receipt the server has not answered yet is kept under
	/// "pendingIAPItem{UId}", and creating the operation sends it again, as the login does.
	/// </summary>
	public class IAPOperation : BaseOperation
	{
		/// <summary>
		/// Set once the store has been asked to start.
		/// </summary>
		public static bool UnibillInitialized { get; private set; }

		/// <summary>
		/// Set once the store has answered its start, successfully or not.
		/// </summary>
		public static bool UnibillReady { get; private set; }

		private readonly string _pendingKey;

		public IAPOperation (ServerManager parent) : base (parent)
		{
			_pendingKey = string.Format ("pendingIAPItem{0}", Manager.UId);
			if (!UnibillInitialized) {
				UnibillInitialized = true;
				Unibiller.onBillerReady += BillerReady;
				Unibiller.Initialise ();
			}
			if (Preferences.HasKey (_pendingKey)) {
				string[] pending = Preferences.Get (_pendingKey).Split ('\n');
				Logger.Debug ("IAPOperation: checking the pending purchase " + pending [0]);
				ValidateReceipt (pending [0], pending.Length > 1 ? pending [1] : string.Empty, PendingValidationResult, PendingValidationError);
			}
		}

		public int iapId { get; set; }

		public string ProductId { get; set; }

		private static void BillerReady (UnibillState state)
		{
			Logger.Debug ("IAPOperation::BillerReady " + state);
			UnibillReady = true;
		}

		public override void Request ()
		{
			Logger.Debug ("IAPOperation::Request " + iapId + " " + ProductId);
			if (string.IsNullOrEmpty (ProductId)) {
				Response (ServerResult.INVALID_ITEMID);
				return;
			}
			Unibiller.onPurchaseCompleteEvent += PurchaseComplete;
			Unibiller.onPurchaseFailed += PurchaseFailed;
			Unibiller.initiatePurchase (ProductId);
		}

		void PurchaseComplete (PurchaseEvent purchase)
		{
			if (purchase.PurchasedItem.Id != ProductId) {
				return;
			}
			Unibiller.onPurchaseCompleteEvent -= PurchaseComplete;
			Unibiller.onPurchaseFailed -= PurchaseFailed;
			Preferences.Set (_pendingKey, ProductId + "\n" + purchase.Receipt);
			ValidateReceipt (ProductId, purchase.Receipt, ValidateReceiptResult, ErrorCallback);
		}

		void PurchaseFailed (PurchasableItem item)
		{
			if (item.Id != ProductId) {
				return;
			}
			Logger.Debug ("IAPOperation::PurchaseFailed " + item.Id);
			Unibiller.onPurchaseCompleteEvent -= PurchaseComplete;
			Unibiller.onPurchaseFailed -= PurchaseFailed;
			Response (ServerResult.Failed);
		}

		void ValidateReceipt (string productId, string receipt, System.Action<GenericWebResponse> onResult, System.Func<GenericWebErrorResponse, bool> onError)
		{
			IAPValidatReceiptRequest request = new IAPValidatReceiptRequest ();
			request.BuyerId = Manager.UId;
			request.OrderNo = Manager.RecentIAPOrderId;
			request.Receipt = receipt;
			request.ProductId = productId;
			request.Platform = IAPPlatforms.GOOGLE_PLAY;
			Manager.WebClient.QueueRequest<IAPValidatReceiptRequest, IAPValidateReceiptResponse> ("IAPValidatReceiptRequest", request, onResult, onError);
		}

		void ValidateReceiptResult (GenericWebResponse response)
		{
			IAPValidateReceiptResponse r = response.Object as IAPValidateReceiptResponse;
			Logger.Debug ("IAPOperation::ValidateReceiptResult:" + r.Result);
			Preferences.Delete (_pendingKey);
			Response (r.Result, r);
		}

		/// <summary>
		/// The server has the receipt, whatever its verdict, so it is not sent again.
		/// </summary>
		void PendingValidationResult (GenericWebResponse response)
		{
			IAPValidateReceiptResponse r = response.Object as IAPValidateReceiptResponse;
			Logger.Debug ("IAPOperation::PendingValidationResult:" + r.Result);
			Preferences.Delete (_pendingKey);
		}

		bool PendingValidationError (GenericWebErrorResponse response)
		{
			Logger.Warn ("IAPOperation: the pending purchase stays for the next login: " + response.Message);
			return false;
		}
	}
}
