/*
 * Presence states; Offline and Online alias OFFLINE and ONLINE.
 */
namespace PrileTia.Endgods.Domain
{
    public enum UserStatus
    {
        NONE = 0,
        OFFLINE = 1,
        ONLINE = 2,
        // The client's spellings.
        Offline = OFFLINE,
        Online = ONLINE
    }
}
