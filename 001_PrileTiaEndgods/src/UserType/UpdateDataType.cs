/*
 * Bit flags that name which parts of the data to refresh. Combine them with |: PROFILEINFO |
 * GAMEINFO gives 10, and ALLINFO (63) sets all six bits.
 */
using System;

namespace PrileTia.Endgods.UserType
{
	[Flags]
	public enum UpdateDataType
	{
		USERINFO = 1,
		PROFILEINFO = 2,
		PLAYERINFO = 4,
		GAMEINFO = 8,
		HISTORYRECORDINFO = 16,
		TEAMMEMBERINFO = 32,
		ALLINFO = 63,
		// The client's spellings.
		ACCOUNT_INFO = USERINFO,
		PROFILE_INFO = PROFILEINFO,
		PLAYER_INFO = PLAYERINFO,
		GAME_INFO = GAMEINFO,
		HISTORY_INFO = HISTORYRECORDINFO,
		TEAM_MEMBERS = TEAMMEMBERINFO
	}
}
