/*
 * Request puts Nickname in a ChangeNickNameRequest, subscribes ChangeNicknameResult to the Photon
 * client's shared response event and queues it with the session token.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Renames the player on the lobby server, which then refreshes the profile.
	/// </summary>
	public class ChangeNicknameOperation : BaseOperation
	{
		public ChangeNicknameOperation (ServerManager server) : base (server)
		{
		}

		public string Nickname { get; set; }

		public override void Request ()
		{
			Logger.Debug("ChangeNicknameOperation::Request");
			ChangeNickNameRequest req = new ChangeNickNameRequest();
			req.NickName = Nickname;
			Manager.PhotonClient.OnResponseCallback += ChangeNicknameResult;
			Manager.PhotonClient.QueueRequest<ChangeNickNameRequest,ChangeNickNameResponse>((byte)ClientRequestCode.ChangeNickNameRequest, req, Manager.Token);
		}

		private void ChangeNicknameResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The shared event also delivers other responses, which pass untouched. The rename
			// answer unsubscribes the handler, so it fires only once, and then reports the server
			// result and payload.
			if(response.ResponseCode == ClientResponseCode.ChangeNickNameResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= ChangeNicknameResult;
				Response(result, response.Payload);
			}
		}
	}
}
