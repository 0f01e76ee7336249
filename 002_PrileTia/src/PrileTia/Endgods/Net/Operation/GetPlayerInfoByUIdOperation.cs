/*
 * Asks the game server over Photon for the player info of the player in UId and answers with only
 * the PlayerInfo unpacked from the reply.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches another player's currencies and rank; the payload is the PlayerInfo.
	/// </summary>
	public class GetPlayerInfoByUIdOperation : BaseOperation
	{
		public GetPlayerInfoByUIdOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Read when Request builds the message, so set it beforehand.
		/// </summary>
		public long UId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetPlayerInfoByUIdOperation::Request");
			PlayerInfoRequest req = new PlayerInfoRequest();
			req.UId = UId;
			Manager.PhotonClient.OnResponseCallback += GetPlayerInfoByUIdResult;
			Manager.PhotonClient.QueueRequest<PlayerInfoRequest,PlayerInfoResponse>((byte)ClientRequestCode.GetPlayerInfoRequest, req, Manager.Token);
		}

		private void GetPlayerInfoByUIdResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetPlayerInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetPlayerInfoByUIdResult;
				PlayerInfoResponse r = response.Payload as PlayerInfoResponse;
				// A payload of another type yields a null PlayerInfo, while the server's result
				// still passes through.
				Response(result, r != null ? r.PlayerInfo : null);
			}
		}
	}
}
