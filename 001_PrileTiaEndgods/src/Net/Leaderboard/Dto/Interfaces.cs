/*
 * Plain data objects for leaderboard requests and responses, paired by name, such as
 * GetRankRequest and GetRankResponse. Requests derive from the empty BaseRequest. Every response
 * inherits a ServerResult field from BaseResponse, so even PingResponse and SetLeaderboardResponse
 * carry a result. All members are public fields, not properties.
 */
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Leaderboard.Dto
{
    public abstract class BaseRequest
    {
    }

    public abstract class BaseResponse
    {
        public ServerResult Result;
    }

    public class GetLeaderboardRequest : BaseRequest
    {
        /// <summary>
        /// An int here, while GetRankRequest uses the LeaderboardType type.
        /// </summary>
        public int LeaderboardType;
        public int RoomType;
        public int RoomId;
        public string Token;
    }

    public class GetLeaderboardResponse : BaseResponse
    {
        public List<LeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardHistoryRequest : BaseRequest
    {
        public int RoomType;
        public string Token;
        /// <summary>
        /// Month and Year are plain ints; nothing here bounds them.
        /// </summary>
        public int Month;
        public int Year;
    }

    public class GetLeaderboardHistoryResponse : BaseResponse
    {
        public List<LeaderboardEntry> Leaderboard;
    }

    /// <summary>
    /// Carries no Token, unlike the get requests.
    /// </summary>
    public class SetLeaderboardRequest : BaseRequest
    {
        public List<LeaderboardEntry> Leaderboard;
    }

    public class SetLeaderboardResponse : BaseResponse
    {
    }

    public class PingRequest : BaseRequest
    {
    }

    public class PingResponse : BaseResponse
    {
    }

    public class GetRankRequest : BaseRequest
    {
        public long UId;
        public LeaderboardType LeaderboardType;
    }

    public class GetRankResponse : BaseResponse
    {
        public Rank Rank;
    }

    public class GetFriendsWorldRanksRequest : BaseRequest
    {
        public List<long> FriendList;
        public string Token;
    }

    public class GetFriendsWorldRanksResponse : BaseResponse
    {
        /// <summary>
        /// Keyed by long, the same type as the ids in FriendList.
        /// </summary>
        public Dictionary<long, LeaderboardEntry> RankList;
    }
    
    public class GetBossLeaderboardRequest: BaseRequest
    {
        public int BossId;
        public string Token;
    }

    public class GetBossLeaderboardResponse: BaseResponse
    {
        public List<BossLeaderboardEntry> Leaderboard;
    }
    
    public class GetTeamLeaderboardRequest: BaseRequest
    {
        public int Limit;
        public string Token;
    }

    public class GetTeamLeaderboardResponse: BaseResponse
    {
        public List<TeamLeaderboardEntry> Leaderboard;
    }
    
    
    public class GetTeamRankRequest: BaseRequest
    {
        public int TeamID;
        public string Token;
    }

    public class GetTeamRankResponse: BaseResponse
    {
        /// <summary>
        /// A bare lower-case int, unlike the Rank object in GetRankResponse.
        /// </summary>
        public int rank;
    }
}
