/*
 * Request holding two long values, uID and productID, and nothing else.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class IAPPhotonRequest : BaseRequestMsg
    {
        public long uID;
        public long productID;
    }
}
