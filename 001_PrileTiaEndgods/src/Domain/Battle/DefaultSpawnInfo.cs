/*
 * Map data for a battle-start spawn: owner, team, lane, and both world position and lane fraction.
 */
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Domain.Battle
{
    public class DefaultSpawnInfo
    {
        public int PlayerIndex;
        public int TeamIndex;
        public int SpawnId;
        public BattleSpawnType SpawnType;
        public int LaneIndex;
        public Vector3D WorldPos;
        public float LanePos;
    }
}
