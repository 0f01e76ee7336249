/*
 * Message pairs for team management: create, disband, update settings, act on a member, fetch team
 * or member info, list, search, recommend and fetch pending members. Existing teams are addressed
 * by an int TeamID and members by a long id. Each response here either has no fields beyond its
 * base or holds a TeamInfo, a TeamMemberInfo or a list of one of them. The list-bearing responses
 * have no constructor, so their lists stay null until assigned.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    using System.Collections.Generic;
    using Domain;
    using Domain.Enum;
    using UserType;

    public class CreateTeamRequest : BaseRequestMsg
    {
        public string Name { get; set; }

        public TeamLogo Logo { get; set; }

        public TeamMode Mode { get; set; }
    }

    public class CreateTeamResponse : BaseResponseMsg
    {
    }

    public class DisbandTeamRequest : BaseRequestMsg
    {
        public int TeamID { get; set; }
    }

    public class DisbandTeamResponse : BaseResponseMsg
    {
    }

    public class UpdateTeamSettingRequest : BaseRequestMsg
    {
        public int TeamID { get; set; }

        public TeamSettingFlags Flags { get; set; }

        public TeamLogo Logo { get; set; }

        public TeamMode Mode { get; set; }
    }

    public class UpdateTeamSettingResponse : BaseResponseMsg
    {
    }

    /// <summary>
    /// One request type covers the member operations: Action selects which one, and MemberID gives
    /// the member it applies to.
    /// </summary>
    public class TeamMemberRequest : BaseRequestMsg
    {
        public TeamAction Action { get; set; }

        public int TeamID { get; set; }

        public long MemberID { get; set; }
    }

    public class TeamMemberResponse : BaseResponseMsg
    {
    }

    public class GetTeamInfoRequest : BaseRequestMsg
    {
        public int TeamID { get; set; }
    }

    public class GetTeamInfoResponse : BaseResponseMsg
    {
        public TeamInfo TeamInfo { get; set; }
    }

    public class GetTeamMemberInfoRequest : BaseRequestMsg
    {
        public int TeamID { get; set; }

        public long TeamMemberID { get; set; }
    }

    public class GetTeamMemberInfoResponse : BaseResponseMsg
    {
        public TeamMemberInfo TeamMemberInfo { get; set; }
    }

    public class GetTeamListRequest : BaseRequestMsg
    {
    }

    public class GetTeamListResponse : BaseResponseMsg
    {
        public List<TeamInfo> TeamList { get; set; }
    }

    public class GetTeamPendingListRequest : BaseRequestMsg
    {
    }

    public class GetTeamPendingListResponse : BaseResponseMsg
    {
        public List<TeamMemberInfo> TeamPendingList { get; set; }
    }

    /// <summary>
    /// Searches by a name string and returns the same TeamList shape as the plain and recommended
    /// list requests, so all three results can be handled alike.
    /// </summary>
    public class SearchTeamRequest : BaseRequestMsg
    {
        public string TeamName { get; set; }
    }

    public class SearchTeamResponse : BaseResponseMsg
    {
        public List<TeamInfo> TeamList { get; set; }
    }

    public class GetRecommendedTeamListRequest : BaseRequestMsg
    {
    }

    public class GetRecommendedTeamListResponse : BaseResponseMsg
    {
        public List<TeamInfo> TeamList { get; set; }
    }
}
