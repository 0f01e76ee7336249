/*
 * Sends one team membership change, chosen by Action, over the lobby connection and reports the
 * server's result with the response payload. Every action shares the same request and response
 * codes. The handler therefore cannot tell actions apart and takes the first team member response
 * after it attaches.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// One change of team membership, by Action: join, leave, approve or reject an application, kick,
	/// promote to leader.
	/// </summary>
	public class TeamMemberOperation : BaseOperation
	{
		public TeamMemberOperation (ServerManager server) : base (server)
		{
		}

		public int TeamID { get; set; }

		public long MemberID { get; set; }

		public TeamAction Action { get; set; }

		public override void Request ()
		{
			Logger.Debug("TeamMemberOperation::Request");
			TeamMemberRequest req = new TeamMemberRequest();
			req.Action = Action;
			req.TeamID = TeamID;
			// All three fields go out whatever the action, so any not set for this action carry
			// their defaults.
			req.MemberID = MemberID;
			Manager.PhotonClient.OnResponseCallback += TeamMemberResult;
			Manager.PhotonClient.QueueRequest<TeamMemberRequest,TeamMemberResponse>((byte)ClientRequestCode.TeamMemberRequest, req, Manager.Token);
		}

		private void TeamMemberResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.TeamMemberResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= TeamMemberResult;
				Response(result, response.Payload);
			}
		}
	}
}
