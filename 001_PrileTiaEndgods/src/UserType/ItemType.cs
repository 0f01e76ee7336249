/*
 * Item kinds numbered from 0 (HERO) to 5 (FRAME); each alias has the same number as its target.
 */
namespace PrileTia.Endgods.UserType
{
	public enum ItemType
	{
		HERO,
		SKIN,
		PORTRAIT,
		GEM,
		GOLD,
		FRAME,
		// The client's spellings.
		HERO_SKIN = SKIN,
		HeroUnit = HERO,
		HeroSkin = SKIN,
		Portrait = PORTRAIT
	}
}
