/*
 * Sends an empty request for recommended teams to the game server over Photon and returns the raw
 * payload through Response. Nothing in the request body identifies the player; only the session
 * token passed to QueueRequest does.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches teams suggested for this player to join; the payload is the GetRecommendedTeamListResponse.
	/// </summary>
	public class GetRecommendedTeamListOperation : BaseOperation
	{
		public GetRecommendedTeamListOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetRecommendedTeamListOperation::Request");
			GetRecommendedTeamListRequest req = new GetRecommendedTeamListRequest();
			Manager.PhotonClient.OnResponseCallback += GetRecommendedTeamListResult;
			Manager.PhotonClient.QueueRequest<GetRecommendedTeamListRequest,GetRecommendedTeamListResponse>((byte)ClientRequestCode.GetRecommendedTeamListRequest, req, Manager.Token);
		}

		private void GetRecommendedTeamListResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Replies with other codes are ignored and the handler stays attached. The first
			// matching reply detaches it before Response is called.
			if(response.ResponseCode == ClientResponseCode.GetRecommendedTeamListResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetRecommendedTeamListResult;
				Response(result, response.Payload);
			}
		}
	}
}
