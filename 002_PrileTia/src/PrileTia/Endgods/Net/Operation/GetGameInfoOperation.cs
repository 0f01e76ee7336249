/*
 * Requests this player's game info over Photon, using Manager.UId rather than a settable id. It
 * hands the whole response payload, not just its GameInfo, to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches this player's heroes, decks, skins, portraits and gifts, for the player data cache.
	/// </summary>
	public class GetGameInfoOperation : BaseOperation
	{
		public GetGameInfoOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetGameInfoOperation::Request");
			GameInfoRequest req = new GameInfoRequest();
			req.UId = Manager.UId;
			Manager.PhotonClient.OnResponseCallback += GetGameInfoResult;
			Manager.PhotonClient.QueueRequest<GameInfoRequest,GameInfoResponse>((byte)ClientRequestCode.GetGameInfoRequest, req, Manager.Token);
		}

		private void GetGameInfoResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Only a GetGameInfoResponse ends the operation. Other replies on the shared event
			// pass by with the handler still attached.
			if(response.ResponseCode == ClientResponseCode.GetGameInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetGameInfoResult;
				Response(result, response.Payload);
			}
		}
	}
}
