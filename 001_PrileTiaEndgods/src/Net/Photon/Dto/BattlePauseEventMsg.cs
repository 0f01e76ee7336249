/*
 * Event message wrapping one BattlePausedEventArgs object in its Args field.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{
   public class BattlePauseEventMsg : BaseEventMsg
   {
      public BattlePausedEventArgs Args;
   }
}
