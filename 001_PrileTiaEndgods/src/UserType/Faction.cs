/*
 * Factions; the default 0 is HEAVEN, not NONE, which is -1.
 */
namespace PrileTia.Endgods.UserType
{
	public enum Faction
	{
		HEAVEN,
		HELL,
		NONE = -1,
		BOTH = 2,
		// The client's spellings.
		FACTION_TAIYANG = HEAVEN,
		Heaven = HEAVEN,
		Hell = HELL
	}
}
