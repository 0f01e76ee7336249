/*
 * Asks the game server over Photon for the team whose id is in TeamID and forwards the raw payload
 * to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches a team and its members; the payload is the GetTeamInfoResponse.
	/// </summary>
	public class GetTeamInfoOperation : BaseOperation
	{
		public GetTeamInfoOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Copied into the request when Request runs, so set it beforehand.
		/// </summary>
		public int TeamID { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetTeamInfoOperation::Request");
			GetTeamInfoRequest req = new GetTeamInfoRequest();
			req.TeamID = TeamID;
			Manager.PhotonClient.OnResponseCallback += GetTeamInfoResult;
			Manager.PhotonClient.QueueRequest<GetTeamInfoRequest,GetTeamInfoResponse>((byte)ClientRequestCode.GetTeamInfoRequest, req, Manager.Token);
		}

		private void GetTeamInfoResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Other response codes are skipped, and the handler waits until a GetTeamInfoResponse
			// arrives.
			if(response.ResponseCode == ClientResponseCode.GetTeamInfoResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetTeamInfoResult;
				Response(result, response.Payload);
			}
		}
	}
}
