/*
 * Asks the game server over Photon for the latest prices of the item kind in itemType and returns
 * the raw payload through Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the current prices of one kind of item; the payload is the GetLatestPriceItemResponse.
	/// </summary>
	public class GetLatestPriceItemOperation : BaseOperation
	{
		public GetLatestPriceItemOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Copied into the request as it is built, so it must be set before Request.
		/// </summary>
		public ItemType itemType { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetLatestPriceItemOperation::Request");
			GetLatestPriceItemRequest req = new GetLatestPriceItemRequest();
			req.itemType = itemType;
			Manager.PhotonClient.OnResponseCallback += GetLatestPriceItemResult;
			Manager.PhotonClient.QueueRequest<GetLatestPriceItemRequest,GetLatestPriceItemResponse>((byte)ClientRequestCode.GetLatestPriceItemRequest, req, Manager.Token);
		}

		private void GetLatestPriceItemResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Replies with other codes on the shared event are skipped without detaching the
			// handler.
			if(response.ResponseCode == ClientResponseCode.GetLatestPriceItemResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetLatestPriceItemResult;
				Response(result, response.Payload);
			}
		}
	}
}
