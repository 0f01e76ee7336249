/*
 * Event message wrapping one BattleHeroUpdateEventArgs object in its Args field.
 */
using PrileTia.Endgods.BattleLogic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleHeroUpdateEventMsg : BaseEventMsg
    {
        public BattleHeroUpdateEventArgs Args;
    }
}
