/*
 * Event message wrapping one BattleHeroStateChangeEventArgs object in its Args field.
 */
using PrileTia.Endgods.BattleLogic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleHeroStateChangeEventMsg : BaseEventMsg
    {
        public BattleHeroStateChangeEventArgs Args;
    }
}
