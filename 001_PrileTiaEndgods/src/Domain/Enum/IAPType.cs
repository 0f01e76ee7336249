namespace PrileTia.Endgods.Domain.Enum
{
    /// <summary>
    /// Implicitly numbered from zero.
    /// </summary>
    public enum IAPType
    {
        GOLD,
        GEM,
        BUNDLE,
        // The client's spellings, by number.
        Gem0 = GOLD,
        Gem1 = GEM,
        Gem2 = BUNDLE
    }
}
