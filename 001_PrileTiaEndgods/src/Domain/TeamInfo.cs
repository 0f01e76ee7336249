/*
 * Holds one team's identity, leader, logo, mode, member counts, win record and member list.
 */
namespace PrileTia.Endgods.Domain
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using PrileTia.Endgods.Domain.Enum;

	public class TeamInfo
	{
		public Int32 ID {get;set;}
		public String Name {get;set;}
		public Int64 LeaderID {get;set;}
		public String LeaderBattleTag {get;set;}
		public TeamLogo Logo {get;set;}
		/// <summary>
		/// Mirrors Logo as JSON text: reading gives an empty string when Logo is null, and writing
		/// null sets Logo to a default TeamLogo, whose three ids are 0, rather than null.
		/// </summary>
		public String LogoJSON
		{
			get => (Logo != null) ? JsonConvert.SerializeObject(Logo) : String.Empty;
			set => Logo = (value != null) ? JsonConvert.DeserializeObject<TeamLogo>(value) : new TeamLogo();
		}
		public TeamMode Mode {get;set;}
		public Int32 MemCount {get;set;}
		public Int32 MaxMemCount {get;set;}
		public Int32 Win {get;set;}
		public Int32 Lose {get;set;}
		public Int32 NetWin {get;set;}
		public List<TeamMemberInfo> TeamMembers {get;set;}
	}
}
