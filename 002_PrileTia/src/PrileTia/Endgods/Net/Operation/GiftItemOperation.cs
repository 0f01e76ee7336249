/*
 * Sends a gift of one item from this player to another over Photon and forwards the raw payload to
 * Response. The sender comes from Manager.UId; the receiver, item id and item type come from
 * properties set before Request.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Sends an item to another player, paid for by this one.
	/// </summary>
	public class GiftItemOperation : BaseOperation
	{
		public GiftItemOperation (ServerManager server) : base (server)
		{
		}

		public int ItemId { get; set; }

		public ItemType ItemType { get; set; }

		public long RecieverUId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GiftItemOperation::Request");
			GiftItemRequest req = new GiftItemRequest();
			// The giver is always this session's player; only the receiver is chosen by the
			// caller.
			req.GiftedUId = Manager.UId;
			req.RecieverUId = RecieverUId;
			req.ItemId = ItemId;
			req.ItemType = ItemType;
			Manager.PhotonClient.OnResponseCallback += GiftItemResult;
			Manager.PhotonClient.QueueRequest<GiftItemRequest,GiftItemResponse>((byte)ClientRequestCode.GiftItemRequest, req, Manager.Token);
		}

		private void GiftItemResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Replies with other codes leave the handler attached until a GiftItemResponse comes.
			if(response.ResponseCode == ClientResponseCode.GiftItemResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GiftItemResult;
				Response(result, response.Payload);
			}
		}
	}
}
