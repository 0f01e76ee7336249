/// <summary>
/// The player's side. The numbers match the repo "faction" fields and 001's Faction: HEAVEN 0,
/// HELL 1, NONE -1, so a faction read from data can be cast straight to this enum.
/// </summary>
public enum GAMEFACTION
{
	NONE = -1,
	HEAVEN = 0,
	HELL = 1
}
