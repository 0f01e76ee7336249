/*
 * Asks the game server over Photon for the game info of the player in UId and answers with only
 * the GameInfo taken out of the response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches another player's heroes and decks; the payload is the GameInfo.
	/// </summary>
	public class GetGameInfoByUIdOperation : BaseOperation
	{
		public GetGameInfoByUIdOperation (ServerManager server) : base (server)
		{
		}

		public long UId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetGameInfoByUIdOperation::Request");
			GameInfoRequest req = new GameInfoRequest();
			req.UId = UId;
			// The handler goes on the shared response event before the request is queued, and it
			// is removed only when a GetGameInfoResponse arrives.
			Manager.PhotonClient.OnResponseCallback += GetGameInfoByUIdResult;
			Manager.PhotonClient.QueueRequest<GameInfoRequest,GameInfoResponse>((byte)ClientRequestCode.GetGameInfoRequest, req, Manager.Token);
		}

		private void GetGameInfoByUIdResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetGameInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetGameInfoByUIdResult;
				GameInfoResponse r = response.Payload as GameInfoResponse;
				// A payload of another type gives the caller a null GameInfo, while the server's
				// result is still passed on.
				Response(result, r != null ? r.GameInfo : null);
			}
		}
	}
}
