/*
 * Double-reward kinds 0 to 2; EXP, GOLD and GEM are aliases.
 */
namespace PrileTia.Endgods.Domain
{
    public enum RewardType
    {
        PvPx2Exp = 0,
        PvPx2Gold,
        PvPx2Gem,
        // The client's spellings.
        EXP = PvPx2Exp,
        GOLD = PvPx2Gold,
        GEM = PvPx2Gem
    }
}
