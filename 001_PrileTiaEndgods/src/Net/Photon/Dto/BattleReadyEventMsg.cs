/*
 * Holds three battle event messages, and each wraps one BattleLogic argument object. The ready
 * event also carries a player index and a team index, both bytes with the range 0 to 255.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{
   public class BattleHeroPlayerIndexChangedMsg : BaseEventMsg
   {
      public BattleHeroPlayerIndexChangedArgs Args;
   }
   public class BattleReadyEventMsg : BaseEventMsg
   {
      public BattleReadyEventArgs Args;
      public byte PlayerIndex;
      public byte TeamIndex;
   }
   public class BattlePlayerIndexAssignedEventMsg : BaseEventMsg
   {
      public BattlePlayerIndexAssignedEventArgs Args;
   }
}
