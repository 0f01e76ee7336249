/*
 * Holds one match's ids, mode, status, server address and player list.
 */
namespace PrileTia.Endgods.Domain
{
	using System.Collections.Generic;
	using PrileTia.Endgods.Domain.Enum;

	public class MatchInfo
	{
		public long MatchId { get; set; }
		public int RoomTypeId { get; set; }
		public MatchMode MatchMode { get; set; }
		public MatchStatus MatchStatus { get; set; }
		public string GameServerIP { get; set; }

		public List<ProfileInfo> Players { get; set; }

		public MatchInfo()
		{
			// Starts empty so callers can add players without a null check.
			Players = new List<ProfileInfo>();
		}
	}
}
