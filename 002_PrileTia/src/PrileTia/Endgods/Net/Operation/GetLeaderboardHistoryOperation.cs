/*
 * Asks the leaderboard web service for the PvP leaderboard of a given Month, Year and RoomType,
 * sent with the session token. It answers with the Leaderboard from the reply; errors go to the
 * inherited ErrorCallback instead of the result handler.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Leaderboard.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the PvP leaderboard of a past month; the payload is the list of LeaderboardEntry.
	/// </summary>
	public class GetLeaderboardHistoryOperation : BaseOperation
	{
		public GetLeaderboardHistoryOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// Month, Year and RoomType are read only when Request runs. They are sent as they are,
		/// with no range check here.
		/// </summary>
		public int Month { get; set; }

		public int Year { get; set; }

		public int RoomType { get; set; }

		public override void Request ()
		{
			Logger.Debug ("GetLeaderboardHistoryOperation::Request");
			GetLeaderboardHistoryRequest request = new GetLeaderboardHistoryRequest ();
			request.RoomType = RoomType;
			request.Token = Manager.Token;
			request.Month = Month;
			request.Year = Year;
			Manager.LeaderboardClient.QueueRequest<GetLeaderboardHistoryRequest, GetLeaderboardHistoryResponse> ("GetLeaderboardHistoryRequest", request, GetLeaderboardHistoryResult, ErrorCallback);
		}

		void GetLeaderboardHistoryResult (GenericWebResponse response)
		{
			GetLeaderboardHistoryResponse r = response.Object as GetLeaderboardHistoryResponse;
			Logger.Debug ("GetLeaderboardHistoryOperation::GetLeaderboardHistoryResult:" + r.Result);
			Response (r.Result, r.Leaderboard);
		}
	}
}
