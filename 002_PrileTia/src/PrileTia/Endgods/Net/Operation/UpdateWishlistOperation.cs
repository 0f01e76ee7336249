/*
 * Sends a wishlist change to the game server through PhotonClient and passes the server's answer
 * to Response. The handler is subscribed just before the request is queued. It then sees every
 * answer PhotonClient dispatches until one carries the wishlist response code.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Adds an item to the player's wishlist, or removes it when IsAdd is false.
	/// </summary>
	public class UpdateWishlistOperation : BaseOperation
	{
		public UpdateWishlistOperation (ServerManager server) : base (server)
		{
		}

		public int ItemId { get; set; }

		public ItemType ItemType { get; set; }

		public bool IsAdd { get; set; }

		public override void Request ()
		{
			Logger.Debug("UpdateWishlistOperation::Request");
			UpdateWishlistRequest req = new UpdateWishlistRequest();
			req.ItemId = ItemId;
			req.ItemType = ItemType;
			req.IsAdd = IsAdd;
			// PhotonClient raises OnResponseCallback for every answer, in subscription order, so
			// this subscription is what lets the handler see the wishlist answer at all.
			Manager.PhotonClient.OnResponseCallback += UpdateWishlistResult;
			Manager.PhotonClient.QueueRequest<UpdateWishlistRequest,UpdateWishlistResponse>((byte)ClientRequestCode.UpdateWishlistRequest, req, Manager.Token);
		}

		private void UpdateWishlistResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Answers for other requests are skipped. Unsubscribing marks this answer as taken,
			// and PhotonClient then stops offering it to later handlers waiting on the same code.
			if(response.ResponseCode == ClientResponseCode.UpdateWishlistResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= UpdateWishlistResult;
				Response(result, response.Payload);
			}
		}
	}
}
