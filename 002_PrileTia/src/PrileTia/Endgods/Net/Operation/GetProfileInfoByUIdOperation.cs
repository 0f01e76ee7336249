/*
 * Asks the game server over Photon for the profile of the player in UId and answers with only the
 * ProfileInfo unpacked from the reply.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches another player's public profile; the payload is the ProfileInfo.
	/// </summary>
	public class GetProfileInfoByUIdOperation : BaseOperation
	{
		public GetProfileInfoByUIdOperation (ServerManager server) : base (server)
		{
		}

		public long UId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetProfileInfoByUIdOperation::Request");
			ProfileInfoRequest req = new ProfileInfoRequest();
			req.UId = UId;
			// Subscribed before queuing so the handler is in place for the reply. It ignores other
			// codes and detaches on the first GetProfileInfoResponse.
			Manager.PhotonClient.OnResponseCallback += GetProfileInfoByUIdResult;
			Manager.PhotonClient.QueueRequest<ProfileInfoRequest,ProfileInfoResponse>((byte)ClientRequestCode.GetProfileInfoRequest, req, Manager.Token);
		}

		private void GetProfileInfoByUIdResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetProfileInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetProfileInfoByUIdResult;
				ProfileInfoResponse r = response.Payload as ProfileInfoResponse;
				// A payload of another type gives the caller null, with the server's result kept.
				Response(result, r != null ? r.ProfileInfo : null);
			}
		}
	}
}
