/*
 * Holds one team's leaderboard row: rank, rank change, identity, leader, logo, level, member
 * counts and win record.
 */
namespace PrileTia.Endgods.Domain
{
	using PrileTia.Endgods.Domain.Enum;
	using Newtonsoft.Json;

	public class TeamLeaderboardEntry
	{
		public int Rank { get; set; }
		public int ID { get; set; }
		public string Name { get; set; }
		public long LeaderID { get; set; }
		public string LeaderName { get; set; }
		public TeamLogo Logo { get; set; }
		/// <summary>
		/// Works like TeamInfo.LogoJSON: a null Logo reads as an empty string, and null input
		/// yields a default TeamLogo.
		/// </summary>
		public string LogoJSON
		{
			get => (Logo != null) ? JsonConvert.SerializeObject(Logo) : string.Empty;
			set => Logo = (value != null) ? JsonConvert.DeserializeObject<TeamLogo>(value) : new TeamLogo();
		}
		public TeamMode Mode { get; set; }
		public int Level { get; set; }
		public int MemberCount { get; set; }
		public int MaxMemCount { get; set; }
		public int Win { get; set; }
		public int Lose { get; set; }
		public int NetWin { get; set; }
		public int RankChange { get; set; }

		public TeamLeaderboardEntry()
		{
			// Defaults the member cap to 4 until a caller sets it.
			MaxMemCount = 4;
		}
	}
}
