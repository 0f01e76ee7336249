/*
 * Request holding a single long UId and no other data.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class PlayerInfoRequest : BaseRequestMsg
    {
        public long UId;
    }
}
