/*
 * Ready request holding one player index as a byte, which has the range 0 to 255.
 */
using PrileTia.Endgods.BattleLogic;
namespace PrileTia.Endgods.Net.Photon.Dto{
   public class BattleReadyRequestMsg : BaseRequestMsg
   {
   public byte PlayerIndex;
   }
}
