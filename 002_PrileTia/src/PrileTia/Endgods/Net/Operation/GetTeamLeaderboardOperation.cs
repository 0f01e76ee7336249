/*
 * Asks the leaderboard web service for the team leaderboard, sending Limit with the session token.
 * It answers with the Leaderboard from the reply; failures go to the inherited ErrorCallback.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Leaderboard.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the team leaderboard; the payload is the list of TeamLeaderboardEntry.
	/// </summary>
	public class GetTeamLeaderboardOperation : BaseOperation
	{
		public GetTeamLeaderboardOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// Sent as it is, with no bound enforced here; an unset Limit sends 0.
		/// </summary>
		public int Limit { get; set; }

		public override void Request ()
		{
			Logger.Debug ("GetTeamLeaderboardOperation::Request");
			GetTeamLeaderboardRequest request = new GetTeamLeaderboardRequest ();
			request.Limit = Limit;
			request.Token = Manager.Token;
			Manager.LeaderboardClient.QueueRequest<GetTeamLeaderboardRequest, GetTeamLeaderboardResponse> ("GetTeamLeaderboardRequest", request, GetTeamLeaderboardResult, ErrorCallback);
		}

		void GetTeamLeaderboardResult (GenericWebResponse response)
		{
			GetTeamLeaderboardResponse r = response.Object as GetTeamLeaderboardResponse;
			Logger.Debug ("GetTeamLeaderboardOperation::GetTeamLeaderboardResult:" + r.Result);
			Response (r.Result, r.Leaderboard);
		}
	}
}
