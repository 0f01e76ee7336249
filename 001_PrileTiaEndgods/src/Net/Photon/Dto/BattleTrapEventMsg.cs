/*
 * Holds the trap update and trap spawn event messages, and each wraps its matching BattleLogic
 * argument object.
 */
using PrileTia.Endgods.BattleLogic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleTrapUpdateEventMsg : BaseEventMsg
    {
        public BattleTrapUpdateEventArgs Args;
    }

    public class BattleTrapSpawnEventMsg : BaseEventMsg
    {
        public BattleTrapSpawnedEventArgs Args;
    }
}
