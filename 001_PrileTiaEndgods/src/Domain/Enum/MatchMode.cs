/*
 * Match sizes; OneOnOne is 0, so an unset mode reads as it.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum MatchMode
    {
        OneOnOne,

        TwoOnTwo,

        TwoCoop
    }
}
