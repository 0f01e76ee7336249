/*
 * Skin purchase request holding one integer skin id, paired with an empty response.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BuyHeroSkinRequest : BaseRequestMsg
    {
        public int HeroSkinId;
    }

    public class BuyHeroSkinResponse : BaseResponseMsg
    {
    }
}
