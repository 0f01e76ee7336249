/*
 * Hero purchase request naming a Faction and an integer hero id, paired with an empty response.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BuyHeroRequest : BaseRequestMsg
    {
        public Faction Faction;
        public int HeroId;
    }
    public class BuyHeroResponse : BaseResponseMsg
    {
    }
}
