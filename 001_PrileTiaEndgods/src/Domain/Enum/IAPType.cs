namespace PrileTia.Endgods.Domain.Enum
{
    /// <summary>
    /// Implicitly numbered from zero.
    /// </summary>
    public enum IAPType
    {
        GOLD,
        GEM,
        BUNDLE
    }
}
