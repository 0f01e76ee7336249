/*
 * Match invitation actions numbered from 0, Create first.
 */
namespace PrileTia.Endgods.Domain
{
    public enum MatchAction
    {
        Create = 0,
        Invite,
        Join,
        Accept,
        Decline,
        Leave
    }
}
