/*
 * Declares the empty BaseRequestMsg root and a message built on it that carries MatchSyncDataArgs.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{
   public class BaseRequestMsg
   {
   }
   public class BattleSyncRespondMsg : BaseRequestMsg
   {
      public MatchSyncDataArgs SyncData;
   }
}
