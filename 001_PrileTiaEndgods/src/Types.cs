/*
 * Three small enums; Gem, Close and Ranked are each 0 and so the defaults, and NORMAL aliases
 * Ranked.
 */
namespace PrileTia.Endgods
{
    public enum CurrencyType
    {
        // Currency
        Gem,
        Gold
    }

    public enum RoomStatus
    {
        Close,
        Open
    }

    public enum RoomType
    {
        Ranked = 0x00,
        NonRanked,
        FriendPvp,
        LeagueOfGods,
        AmateurLeague,
        // The client's spelling.
        NORMAL = Ranked
    }
}
