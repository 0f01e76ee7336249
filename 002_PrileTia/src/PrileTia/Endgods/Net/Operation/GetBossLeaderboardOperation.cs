/*
 * Request sends BossId and the session token through the leaderboard client, not the lobby's
 * Photon client. Answers reach GetBossLeaderboardResult and failures reach the base ErrorCallback.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Leaderboard.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches a boss's damage leaderboard; the payload is the list of BossLeaderboardEntry.
	/// </summary>
	public class GetBossLeaderboardOperation : BaseOperation
	{
		public GetBossLeaderboardOperation (ServerManager parent) : base (parent)
		{
		}

		public int BossId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("GetBossLeaderboardOperation::Request");
			GetBossLeaderboardRequest request = new GetBossLeaderboardRequest ();
			request.BossId = BossId;
			request.Token = Manager.Token;
			Manager.LeaderboardClient.QueueRequest<GetBossLeaderboardRequest, GetBossLeaderboardResponse> ("GetBossLeaderboardRequest", request, GetBossLeaderboardResult, ErrorCallback);
		}

		void GetBossLeaderboardResult (GenericWebResponse response)
		{
			GetBossLeaderboardResponse r = response.Object as GetBossLeaderboardResponse;
			Logger.Debug ("GetBossLeaderboardOperation::GetBossLeaderboardResult:" + r.Result);
			// The result is reported with only the Leaderboard list as the payload, not the whole
			// response object as the e-mail and password operations pass.
			Response (r.Result, r.Leaderboard);
		}
	}
}
