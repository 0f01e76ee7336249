/*
 * Requests this player's team membership over Photon by putting Manager.UId into TeamMemberID, and
 * forwards the whole payload to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches this player's team membership, for the player data cache.
	/// </summary>
	public class GetTeamMemberInfoOperation : BaseOperation
	{
		public GetTeamMemberInfoOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetTeamMemberInfoOperation::Request");
			GetTeamMemberInfoRequest req = new GetTeamMemberInfoRequest();
			req.TeamMemberID = Manager.UId;
			Manager.PhotonClient.OnResponseCallback += GetTeamMemberInfoResult;
			Manager.PhotonClient.QueueRequest<GetTeamMemberInfoRequest,GetTeamMemberInfoResponse>((byte)ClientRequestCode.GetTeamMemberInfoRequest, req, Manager.Token);
		}

		private void GetTeamMemberInfoResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The handler is removed only on a GetTeamMemberInfoResponse. Replies to other
			// operations on the shared event therefore do not end this one, and later replies with
			// this code do not reach it again.
			if(response.ResponseCode == ClientResponseCode.GetTeamMemberInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetTeamMemberInfoResult;
				Response(result, response.Payload);
			}
		}
	}
}
