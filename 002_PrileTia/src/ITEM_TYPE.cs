/// <summary>
/// Shop item kinds as the repo "type" fields number them. GOLD and GEM are the in-app purchase
/// packs; ZODIAC is a portrait.
/// </summary>
public enum ITEM_TYPE
{
	NONE = 0,
	GOLD = 1,
	GEM = 2,
	HERO = 3,
	SKIN = 4,
	ZODIAC = 5
}
