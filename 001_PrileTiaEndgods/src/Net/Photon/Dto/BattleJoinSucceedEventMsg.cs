/*
 * Join result event holding a success flag, message text, room type id, room id and player index.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleJoinSucceedEventMsg : BaseEventMsg
    {
        public bool Success;

        public string Message;

        public int RoomTypeId;
        public int RoomId;
        
        public int PlayerIndex;
    }
}
