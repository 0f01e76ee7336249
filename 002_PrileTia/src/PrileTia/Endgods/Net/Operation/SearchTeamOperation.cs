/*
 * Queues a team search by name on the lobby connection and reports the result with the
 * SearchTeamResponse payload. The response handler is added just before queuing and removed only
 * when a search response code arrives.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Looks teams up by name; the payload is the SearchTeamResponse.
	/// </summary>
	public class SearchTeamOperation : BaseOperation
	{
		public SearchTeamOperation (ServerManager server) : base (server)
		{
		}

		public string TeamName { get; set; }

		public override void Request ()
		{
			Logger.Debug("SearchTeamOperation::Request");
			SearchTeamRequest req = new SearchTeamRequest();
			// The name is sent unchanged; an empty or null name is not checked here.
			req.TeamName = TeamName;
			Manager.PhotonClient.OnResponseCallback += SearchTeamResult;
			Manager.PhotonClient.QueueRequest<SearchTeamRequest,SearchTeamResponse>((byte)ClientRequestCode.SearchTeamRequest, req, Manager.Token);
		}

		private void SearchTeamResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Matching is by response code alone; nothing ties the response to this particular
			// request.
			if(response.ResponseCode == ClientResponseCode.SearchTeamResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= SearchTeamResult;
				Response(result, response.Payload);
			}
		}
	}
}
