namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A friend's invitation to a PvP series: who sent it and in which room type.
    /// </summary>
    public class FriendPvpRequest
    {
        public long UId;
        public int RoomTypeId;

        /// <summary>The sender's UId, as the invite popup names the player who sent it.</summary>
        public override string ToString()
        {
            return UId.ToString();
        }
    }
}
