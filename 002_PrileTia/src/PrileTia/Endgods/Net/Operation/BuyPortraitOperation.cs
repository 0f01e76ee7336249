/*
 * Request wraps PortraitId in a BuyPortraitRequest, subscribes BuyPortraitResult to the Photon
 * client's response event and queues the request under the session token.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Buys a portrait with the player's currency on the lobby server.
	/// </summary>
	public class BuyPortraitOperation : BaseOperation
	{
		public BuyPortraitOperation (ServerManager server) : base (server)
		{
		}

		public int PortraitId { get; set; }

		public override void Request ()
		{
			Logger.Debug("BuyPortraitOperation::Request");
			BuyPortraitRequest req = new BuyPortraitRequest();
			req.PortraitId = PortraitId;
			Manager.PhotonClient.OnResponseCallback += BuyPortraitResult;
			Manager.PhotonClient.QueueRequest<BuyPortraitRequest,BuyPortraitResponse>((byte)ClientRequestCode.BuyPortraitRequest, req, Manager.Token);
		}

		private void BuyPortraitResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Responses to other requests share this event and are skipped. The matching one
			// removes the handler, so a later purchase is not answered twice here, then reports
			// the result with the payload.
			if(response.ResponseCode == ClientResponseCode.BuyPortraitResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= BuyPortraitResult;
				Response(result, response.Payload);
			}
		}
	}
}
