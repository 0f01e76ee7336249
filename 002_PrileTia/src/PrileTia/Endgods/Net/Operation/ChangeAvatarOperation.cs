/*
 * Request subscribes ChangeAvatarResult to the Photon client's shared response event, then queues
 * a ChangeAvatarRequest carrying AvatarId and the session token.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Sets the player's avatar on the lobby server.
	/// </summary>
	public class ChangeAvatarOperation : BaseOperation
	{
		public ChangeAvatarOperation (ServerManager server) : base (server)
		{
		}

		public int AvatarId { get; set; }

		public override void Request ()
		{
			Logger.Debug("ChangeAvatarOperation::Request");
			ChangeAvatarRequest req = new ChangeAvatarRequest();
			req.AvatarId = AvatarId;
			Manager.PhotonClient.OnResponseCallback += ChangeAvatarResult;
			Manager.PhotonClient.QueueRequest<ChangeAvatarRequest,ChangeAvatarResponse>((byte)ClientRequestCode.ChangeAvatarRequest, req, Manager.Token);
		}

		private void ChangeAvatarResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Only ChangeAvatarResponse is acted on, since the event also delivers every other
			// lobby response. The handler then unsubscribes before reporting, so a later avatar
			// change made by another operation does not reach this one.
			if(response.ResponseCode == ClientResponseCode.ChangeAvatarResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= ChangeAvatarResult;
				Response(result, response.Payload);
			}
		}
	}
}
