/*
 * Purchase platforms numbered 0 to 4; GOOGLE_PLAY is the default.
 */
namespace PrileTia.Endgods.IAP
{
    public enum IAPPlatforms
    {
        GOOGLE_PLAY,
        APPLE_STORE,
        PAYPAL,
        GTOKEN,
        UNKNOWN
    }
}
