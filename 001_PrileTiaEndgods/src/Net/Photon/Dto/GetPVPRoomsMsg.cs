/*
 * Empty request paired with a response that carries a RoomEntry list, which stays null until
 * something assigns it.
 */
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;
using System.Collections.Generic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GetPVPRoomsRequest : BaseRequestMsg
    {
    }

    public class GetPVPRoomsResponse : BaseResponseMsg
    {
        public List<RoomEntry> RoomList;
    }
}
