/*
 * Declares the empty BaseResponseMsg root and an empty ready response built on it.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{
   public class BaseResponseMsg
   {
   }
   public class BattleReadyResponseMsg : BaseResponseMsg
   {
   }
}
