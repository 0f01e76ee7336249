namespace PrileTia.Endgods.Domain.Enum
{
    /// <summary>
    /// Byte-backed with None as zero, the default.
    /// </summary>
    public enum BattleRewardType : byte
    {
        None = 0,
        Gold,
        Gem,
        Hero,
        Skin,
        // Rewards only the client names, added at the end so the numbers above stay.
        EXP_ONLY,
        EXP_WITH_SPIN,
        // The client's spellings of rewards above.
        NO_REWARD = None,
        GOLD = Gold,
        GEM = Gem,
        CRYSTAL = Gem,
        HERO = Hero,
        SKIN = Skin
    }
}
