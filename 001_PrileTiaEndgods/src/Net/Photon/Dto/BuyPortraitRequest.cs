/*
 * Portrait purchase request holding one integer portrait id, paired with an empty response.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BuyPortraitRequest : BaseRequestMsg
    {
        public int PortraitId;
    }

    public class BuyPortraitResponse : BaseResponseMsg
    {
    }
}
