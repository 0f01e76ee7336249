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
        Skin
    }
}
