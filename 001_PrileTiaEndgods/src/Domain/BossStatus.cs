/*
 * Boss lifecycle states; Disabled is -1, so None at 0 is the default.
 */
namespace PrileTia.Endgods.Domain
{
    public enum BossStatus
    {
        Disabled = -1,
        None = 0,
        Alive,
        Dead,
        Rewarded
    }
}
