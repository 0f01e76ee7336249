/*
 * Event message wrapping one BattleHeroHitEventArgs object in its Args field.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{

   public class BattleHeroHitEventMsg : BaseEventMsg
   {
      public BattleHeroHitEventArgs Args;
   }
}
