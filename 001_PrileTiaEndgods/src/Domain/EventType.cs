/*
 * Byte-sized server event kinds numbered 0 to 10 in declaration order, so inserting a member
 * renumbers those after it.
 */
namespace PrileTia.Endgods.Domain
{
    public enum EventType : byte
    {
        BroadCast = 0,
        Notification,
        RoomOpen,
        RoomClose,
        WeeklyAward,
        MonthlyAward,
        EnableManualMatchMaking,
        DisableManualMatchMaking,
        EnableGameMasterMatchMaking,
        DisableGameMasterMatchMaking,
        WorldBossRelease
    }
}
