/*
 * Asks the leaderboard web service for the world ranks of every friend in the manager's friend
 * list plus this player. It then flattens the returned rank map into a list for Response; failures
 * go to the inherited ErrorCallback.
 */
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Leaderboard.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the world ranks of this player and their friends; the payload is the list of
	/// LeaderboardEntry, in no particular order.
	/// </summary>
	public class GetFriendLeaderboardOperation : BaseOperation
	{
		public GetFriendLeaderboardOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			Logger.Debug ("GetFriendLeaderboardOperation::Request");
			GetFriendsWorldRanksRequest request = new GetFriendsWorldRanksRequest ();
			// Copies the friend ids so that appending this player's id below leaves
			// Manager.FriendList unchanged. With friends 5 and 9 and UId 3, the sent list is 5, 9,
			// 3.
			request.FriendList = new List<long> (Manager.FriendList.Keys);
			request.FriendList.Add (Manager.UId);
			request.Token = Manager.Token;
			Manager.LeaderboardClient.QueueRequest<GetFriendsWorldRanksRequest, GetFriendsWorldRanksResponse> ("GetFriendsWorldRanksRequest", request, GetFriendLeaderboardResult, ErrorCallback);
		}

		void GetFriendLeaderboardResult (GenericWebResponse response)
		{
			GetFriendsWorldRanksResponse r = response.Object as GetFriendsWorldRanksResponse;
			Logger.Debug ("GetFriendLeaderboardOperation::GetFriendLeaderboardResult:" + r.Result);
			List<LeaderboardEntry> entries = new List<LeaderboardEntry> ();
			// A missing RankList yields an empty list rather than null.
			if (r.RankList != null) {
				entries.AddRange (r.RankList.Values);
			}
			Response (r.Result, entries);
		}
	}
}
