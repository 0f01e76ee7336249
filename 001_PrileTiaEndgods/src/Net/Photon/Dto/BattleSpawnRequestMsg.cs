/*
 * Spawn request holding byte slot, player and lane indexes, a combo flag and a Vector3D world
 * position.
 */
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleSpawnRequestMsg : BaseRequestMsg
    {
        public byte SlotIndex;
        public byte PlayerIndex;
        public byte LaneIndex;
        public bool IsCombo;
        public Vector3D WorldPos;
    }
}
