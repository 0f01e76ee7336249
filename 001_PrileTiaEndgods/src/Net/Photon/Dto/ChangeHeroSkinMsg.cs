/*
 * Request pairing an integer hero id with an integer skin id, and an empty response.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ChangeHeroSkinRequest : BaseRequestMsg
    {
        public int HeroID;
        public int SkinID;
    }

    public class ChangeHeroSkinResponse : BaseResponseMsg
    {
    }
}
