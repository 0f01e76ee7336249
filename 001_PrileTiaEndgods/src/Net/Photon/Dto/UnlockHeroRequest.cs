/*
 * Request holding an integer hero id and an isForce flag that defaults to false.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class UnlockHeroRequest : BaseRequestMsg
    {
        public int HeroId;
        public bool isForce = false;
    }
}
