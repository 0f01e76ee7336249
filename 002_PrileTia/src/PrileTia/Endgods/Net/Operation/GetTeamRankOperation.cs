/*
 * Asks the leaderboard web service for the rank of the team in TeamID and answers with the rank
 * field of the reply. Failures go to the inherited ErrorCallback.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Leaderboard.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches a team's rank; the payload is the rank.
	/// </summary>
	public class GetTeamRankOperation : BaseOperation
	{
		public GetTeamRankOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// Read when Request builds the message, so set it beforehand.
		/// </summary>
		public int TeamID { get; set; }

		public override void Request ()
		{
			Logger.Debug ("GetTeamRankOperation::Request");
			GetTeamRankRequest request = new GetTeamRankRequest ();
			request.TeamID = TeamID;
			request.Token = Manager.Token;
			// Success routes to GetTeamRankResult, which logs the result before forwarding it.
			Manager.LeaderboardClient.QueueRequest<GetTeamRankRequest, GetTeamRankResponse> ("GetTeamRankRequest", request, GetTeamRankResult, ErrorCallback);
		}

		void GetTeamRankResult (GenericWebResponse response)
		{
			GetTeamRankResponse r = response.Object as GetTeamRankResponse;
			Logger.Debug ("GetTeamRankOperation::GetTeamRankResult:" + r.Result);
			Response (r.Result, r.rank);
		}
	}
}
