/*
 * Response type that adds no fields to BaseResponseMsg.
 */
using PrileTia.Endgods.IAP;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class IAPPhotonResponse : BaseResponseMsg
    {
    }
}
