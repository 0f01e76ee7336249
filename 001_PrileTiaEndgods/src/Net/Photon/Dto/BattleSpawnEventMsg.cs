/*
 * Holds the spawn outcome events: the success event and the failure event each wrap their own
 * argument type, and the combo event carries no data.
 */
using PrileTia.Endgods.BattleLogic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleHeroSpawnedSucceedEventMsg : BaseEventMsg
    {
        public BattleHeroSpawnSucceedEventArgs Args;
    }
    public class BattleHeroSpawnedFailedEventMsg : BaseEventMsg
    {
        public BattleHeroSpawnFailedEventArgs Args;
    }
    public class BattleComboSpawnedEventMsg : BaseEventMsg
    {
    }
}
