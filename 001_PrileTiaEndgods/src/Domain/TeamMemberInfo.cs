/*
 * Holds one player's team membership record and derives from it whether the player may join a
 * team.
 */
namespace PrileTia.Endgods.Domain
{
	using PrileTia.Endgods.Domain.Enum;
	using PrileTia.Endgods.Net.Result;
	using System;

	public class TeamMemberInfo
	{
		public Int64 MemberID {get;set;}
		public Int32 TeamID {get;set;}
		public String Nickname {get;set;}
		public String BattleTag {get;set;}
		public Int32 Portrait {get;set;}
		public TeamMemberRole Role {get;set;}
		public TeamMemberStatus Status {get;set;}
		public Int32 Win {get;set;}
		public Int32 Lose {get;set;}
		public Int32 NetWin {get;set;}
		public DateTime DateJoined {get;set;}
		public DateTime? DateLeft {get;set;}

		public ServerResult CanJoin 
		{
			get
			{
				// Checks run in order: Active fails; Left fails while DateLeft plus 24 hours is
				// later than DateTime.UtcNow, so leaving at 10:00 blocks until 10:00 next day;
				// pending invite or request fails; anything else, including Left without DateLeft,
				// gives SUCCESS.
				if (Status == TeamMemberStatus.Active)
					return ServerResult.ALREADY_IN_A_TEAM;
				else if (Status == TeamMemberStatus.Left && DateLeft.HasValue && DateLeft.Value.AddHours(24) > DateTime.UtcNow)
					return ServerResult.TEAM_MEMBER_IN_PENALTY_TIME;
				else if (Status == TeamMemberStatus.InvitePending || Status == TeamMemberStatus.RequestPending)
					return ServerResult.TEAM_MEMBER_IN_PENDING_STATUS;
				else
					return ServerResult.SUCCESS;
			}
		}
	}
}
