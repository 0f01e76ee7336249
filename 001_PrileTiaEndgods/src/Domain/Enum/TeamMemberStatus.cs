/*
 * Member states 0 to 6, explicitly numbered; None is the default.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum TeamMemberStatus
    {
        None = 0,
        Active = 1,
        Left = 2,
        Kicked = 3,
        RequestPending = 4,
        InvitePending = 5,
        RequestRejected = 6
    }
}
