/*
 * Map data for one artifact: world position, owning player, lane and spawn id.
 */
namespace PrileTia.Endgods.Domain.Battle
{
    public class ArtifactInfo
    {
        public Vector3D Position;
        public int PlayerIndex;
        public int LaneIndex;
        public int SpawnId;
    }
}
