/*
 * Request holding a single integer giftPos and no other data.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class RecieveGiftRequest : BaseRequestMsg
    {
        public int giftPos;
    }
}
