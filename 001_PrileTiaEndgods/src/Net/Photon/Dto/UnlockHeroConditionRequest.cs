/*
 * Request holding a single integer hero id and no other data.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class UnlockHeroConditionRequest : BaseRequestMsg
    {
        public int HeroId;
    }
}
