/*
 * Requests this player's player info over Photon, with Manager.UId as the id. It forwards the
 * whole payload, not just the PlayerInfo, to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches this player's currencies and rank, for the player data cache.
	/// </summary>
	public class GetPlayerInfoOperation : BaseOperation
	{
		public GetPlayerInfoOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetPlayerInfoOperation::Request");
			PlayerInfoRequest req = new PlayerInfoRequest();
			req.UId = Manager.UId;
			Manager.PhotonClient.OnResponseCallback += GetPlayerInfoResult;
			Manager.PhotonClient.QueueRequest<PlayerInfoRequest,PlayerInfoResponse>((byte)ClientRequestCode.GetPlayerInfoRequest, req, Manager.Token);
		}

		private void GetPlayerInfoResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The handler stays on the shared event until a GetPlayerInfoResponse arrives. It then
			// detaches so that later replies with this code do not call Response again.
			if(response.ResponseCode == ClientResponseCode.GetPlayerInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetPlayerInfoResult;
				Response(result, response.Payload);
			}
		}
	}
}
