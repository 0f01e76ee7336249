/*
 * Tournament match states; PENDING follows -1, so it is 0 and the default.
 */
namespace PrileTia.Endgods.Domain
{
    public enum TournamentMatchStatus
    {
        CANCELLED = -2,
        POSTPONED = -1,
        PENDING,
        ONGOING,
        FINISHED
    }
}
