/*
 * Event message wrapping one BattleProjectileHitEventArgs object in its Args field.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{

   public class BattleProjectileHitEventMsg : BaseEventMsg
   {
      public BattleProjectileHitEventArgs Args;
   }

}
