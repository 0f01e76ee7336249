/*
 * Message type holding a single long UId, built on BaseResponseMsg.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ProfileInfoRequest : BaseResponseMsg
    {
        public long UId;
    }
}
