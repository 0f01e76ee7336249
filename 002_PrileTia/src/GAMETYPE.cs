/// <summary>
/// Kind of game being set up or played. The numbers are stored in replays and compared as ints by
/// the UI (1 and 4 are the single player types), so new members go at the end.
/// </summary>
public enum GAMETYPE
{
	NONE = 0,
	LOCAL = 1,
	PVP = 2,
	FPVP = 3,
	BOSS = 4
}
