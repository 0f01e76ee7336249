using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Connects to the lobby server, leaving the game server if connected to one, and registers
	/// the session's token there. Once registered, the player data cache is requested, the
	/// reconnect retries start over and the lobby's pushes (data changes, match offers) start to
	/// arrive. A failed connection is reported as the result.
	/// </summary>
	public class JoinLobbyOperation : BaseOperation
	{
		public JoinLobbyOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			Logger.Debug ("JoinLobbyOperation::Request");
			if (Manager.PhotonClient.ServerAddress != Manager.LobbyServerIp) {
				Manager.PhotonClient.Disconnect ();
				Manager.PhotonClient.ServerAddress = Manager.LobbyServerIp;
			}
			Manager.PhotonClient.OnResponseCallback += RegisterResult;
			Manager.PhotonClient.OnDisconnectCallback += LobbyConnectFailed;
			Manager.PhotonClient.QueueRequest<RegisterRequest, RegisterResponse> ((byte)ClientRequestCode.RegisterRequest, new RegisterRequest (), Manager.Token);
		}

		void RegisterResult (ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if (response.ResponseCode == ClientResponseCode.RegisterResponse) {
				Manager.PhotonClient.OnResponseCallback -= RegisterResult;
				Manager.PhotonClient.OnDisconnectCallback -= LobbyConnectFailed;
				Logger.Debug ("JoinLobbyOperation::RegisterResult:" + result);
				if (result == ServerResult.Success) {
					Manager.DataManager.Request ();
					global::APIManager.ResetRetryCount ();
				}
				Response (result);
			}
		}

		void LobbyConnectFailed (ServerResult result, object param)
		{
			Manager.PhotonClient.OnResponseCallback -= RegisterResult;
			Manager.PhotonClient.OnDisconnectCallback -= LobbyConnectFailed;
			Response (result);
		}
	}
}
