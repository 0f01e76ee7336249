/*
 * Match phases 0 to 3; STARTED and CLOSED alias Started and Ended.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum MatchStatus
    {
        Create = 0,
        Ready = 1,
        Started = 2,
        Ended = 3,
        // The client's spellings.
        STARTED = Started,
        CLOSED = Ended
    }
}
