namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A friend's invitation to a PvP series: who sent it and in which room type.
    /// </summary>
    public class FriendPvpRequest
    {
        public long UId;
        public int RoomTypeId;
    }
}
