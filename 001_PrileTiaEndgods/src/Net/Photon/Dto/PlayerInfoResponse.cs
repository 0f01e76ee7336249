/*
 * Response wrapping one PlayerInfo domain object in a public field.
 */
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class PlayerInfoResponse : BaseResponseMsg
    {
        public PlayerInfo PlayerInfo;
    }
}
