using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Leaves the lobby and registers with the game server that hosts a match, as a player or as a
	/// spectator. The payload is the PhotonResponse, whose Payload is the ClientGameRegisterResponse
	/// with this client's player index and both decks. A failed connection is reported as the
	/// result.
	/// </summary>
	public class JoinGameOperation : BaseOperation
	{
		public JoinGameOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// The game server, "host:port", as the match offer gave it.
		/// </summary>
		public string GameServerHost { get; set; }

		public long MatchId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("JoinGameOperation::Request " + GameServerHost + " " + MatchId);
			Manager.PhotonClient.Disconnect ();
			Manager.PhotonClient.ServerAddress = GameServerHost;
			Manager.MatchId = MatchId;

			ClientGameRegisterRequest req = new ClientGameRegisterRequest ();
			req.MatchId = MatchId;
			Manager.PhotonClient.OnResponseCallback += JoinGameResult;
			Manager.PhotonClient.OnDisconnectCallback += GameServerConnectFailed;
			Manager.PhotonClient.QueueRequest<ClientGameRegisterRequest, ClientGameRegisterResponse> ((byte)ClientRequestCode.ClientGameRegisterRequest, req, Manager.Token);
		}

		void JoinGameResult (ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if (response.ResponseCode == ClientResponseCode.ClientGameRegisterResponse) {
				Manager.PhotonClient.OnResponseCallback -= JoinGameResult;
				Manager.PhotonClient.OnDisconnectCallback -= GameServerConnectFailed;
				Response (result, param);
			}
		}

		void GameServerConnectFailed (ServerResult result, object param)
		{
			Manager.PhotonClient.OnResponseCallback -= JoinGameResult;
			Manager.PhotonClient.OnDisconnectCallback -= GameServerConnectFailed;
			Response (result);
		}
	}
}
