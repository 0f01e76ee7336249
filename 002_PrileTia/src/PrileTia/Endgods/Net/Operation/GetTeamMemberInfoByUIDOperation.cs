/*
 * Asks the game server over Photon for the team membership of the player in TeamMemberID and
 * forwards the raw payload to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches another player's team membership; the payload is the GetTeamMemberInfoResponse.
	/// </summary>
	public class GetTeamMemberInfoByUIDOperation : BaseOperation
	{
		public GetTeamMemberInfoByUIDOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Takes a user id, the same kind of value GetTeamMemberInfoOperation fills from
		/// Manager.UId. It is read only when Request runs.
		/// </summary>
		public long TeamMemberID { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetTeamMemberInfoByUIDOperation::Request");
			GetTeamMemberInfoRequest req = new GetTeamMemberInfoRequest();
			req.TeamMemberID = TeamMemberID;
			Manager.PhotonClient.OnResponseCallback += GetTeamMemberInfoByUIDResult;
			Manager.PhotonClient.QueueRequest<GetTeamMemberInfoRequest,GetTeamMemberInfoResponse>((byte)ClientRequestCode.GetTeamMemberInfoRequest, req, Manager.Token);
		}

		private void GetTeamMemberInfoByUIDResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Replies with other codes leave the handler attached. The first
			// GetTeamMemberInfoResponse detaches it.
			if(response.ResponseCode == ClientResponseCode.GetTeamMemberInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetTeamMemberInfoByUIDResult;
				Response(result, response.Payload);
			}
		}
	}
}
