/*
 * Purchase outcomes; SUCCESS is 0, so an unset value reads as success.
 */
namespace PrileTia.Endgods.IAP
{
    public enum IAPStatusEnums
    {
        SUCCESS,
        INVALID,
        PENDING,
        FAILED
    }
}
