/*
 * Holds one level's id, faction and Exp, Gold and Gem amounts, each paired with a Replay variant.
 */
namespace PrileTia.Endgods.Domain
{
	using PrileTia.Endgods.UserType;

	public class LevelInfo
	{
		public int LevelId { get; set; }
		public Faction Faction { get; set; }
		public int Exp { get; set; }
		public int Gold { get; set; }
		public int Gem { get; set; }
		public int ReplayExp { get; set; }
		public int ReplayGold { get; set; }
		public int ReplayGem { get; set; }
	}
}
