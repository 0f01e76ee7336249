/*
 * Request sends TeamID in a DisbandTeamRequest with the session token, after DisbandTeamResult is
 * subscribed to the Photon client's response event.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Disbands the team this player leads.
	/// </summary>
	public class DisbandTeamOperation : BaseOperation
	{
		public DisbandTeamOperation (ServerManager server) : base (server)
		{
		}

		public int TeamID { get; set; }

		public override void Request ()
		{
			Logger.Debug("DisbandTeamOperation::Request");
			DisbandTeamRequest req = new DisbandTeamRequest();
			req.TeamID = TeamID;
			Manager.PhotonClient.OnResponseCallback += DisbandTeamResult;
			Manager.PhotonClient.QueueRequest<DisbandTeamRequest,DisbandTeamResponse>((byte)ClientRequestCode.DisbandTeamRequest, req, Manager.Token);
		}

		private void DisbandTeamResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Responses to other requests are ignored. This one unsubscribes the handler, so it
			// fires once, then reports the result and payload.
			if(response.ResponseCode == ClientResponseCode.DisbandTeamResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= DisbandTeamResult;
				Response(result, response.Payload);
			}
		}
	}
}
