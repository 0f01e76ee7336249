/*
 * Flags for team settings; AllSettings is 3, both bits set, and Mode and Logo alias the single
 * bits.
 */
using System;

namespace PrileTia.Endgods.Domain.Enum
{
    [Flags]
    public enum TeamSettingFlags
    {
        None = 0,
        TeamMode = 1,
        TeamLogo = 2,
        AllSettings = TeamMode | TeamLogo,
        // The client's spellings.
        Mode = TeamMode,
        Logo = TeamLogo
    }
}
