/*
 * Request holding an integer room type id, kept behind a plain property over a private field.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GetMatchListRequest : BaseRequestMsg
    {
        private int _roomTypeId;
        public int RoomTypeId
        {
            get { return _roomTypeId; }
            set { _roomTypeId = value; }
        }
    }
}
