/*
 * Requests this player's profile over Photon, using Manager.UId as the id, and forwards the whole
 * payload to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches this player's public profile, for the player data cache.
	/// </summary>
	public class GetProfileInfoOperation : BaseOperation
	{
		public GetProfileInfoOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetProfileInfoOperation::Request");
			ProfileInfoRequest req = new ProfileInfoRequest();
			req.UId = Manager.UId;
			Manager.PhotonClient.OnResponseCallback += GetProfileInfoResult;
			Manager.PhotonClient.QueueRequest<ProfileInfoRequest,ProfileInfoResponse>((byte)ClientRequestCode.GetProfileInfoRequest, req, Manager.Token);
		}

		private void GetProfileInfoResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Only the matching response code detaches the handler and finishes the operation.
			// Replies meant for other operations on the shared event pass by and leave it
			// attached.
			if(response.ResponseCode == ClientResponseCode.GetProfileInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetProfileInfoResult;
				Response(result, response.Payload);
			}
		}
	}
}
