/*
 * Event message with no fields, so its type is the whole message.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{
   public class BattleQuitEventMsg : BaseEventMsg
   {
   }
}
