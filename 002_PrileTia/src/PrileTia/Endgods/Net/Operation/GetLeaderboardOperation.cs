/*
 * Asks the leaderboard web service for a leaderboard picked by LeaderboardType and RoomType, and
 * passes the reply's Result and Leaderboard to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Leaderboard.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches a PvP leaderboard; the payload is the list of LeaderboardEntry.
	/// </summary>
	public class GetLeaderboardOperation : BaseOperation
	{
		public GetLeaderboardOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// Both ints are sent unchanged, with no check on their values here.
		/// </summary>
		public int LeaderboardType { get; set; }

		public int RoomType { get; set; }

		public override void Request ()
		{
			Logger.Debug ("GetLeaderboardOperation::Request");
			GetLeaderboardRequest request = new GetLeaderboardRequest ();
			request.LeaderboardType = LeaderboardType;
			request.RoomType = RoomType;
			request.Token = Manager.Token;
			// Success is routed to GetLeaderboardResult and failures to the inherited
			// ErrorCallback.
			Manager.LeaderboardClient.QueueRequest<GetLeaderboardRequest, GetLeaderboardResponse> ("GetLeaderboardRequest", request, GetLeaderboardResult, ErrorCallback);
		}

		void GetLeaderboardResult (GenericWebResponse response)
		{
			GetLeaderboardResponse r = response.Object as GetLeaderboardResponse;
			Logger.Debug ("GetLeaderboardOperation::GetLeaderboardResult:" + r.Result);
			Response (r.Result, r.Leaderboard);
		}
	}
}
