/*
 * Map layout data listing its paths, artifacts and default spawns.
 */
using Newtonsoft.Json;

namespace PrileTia.Endgods.Domain.Battle
{
    public class MapInfo
    {
        public int Id;
        public int PlayerCount;
        public int LaneCount;
        public PathInfo[] Paths;
        public ArtifactInfo[] Artifacts;
        public DefaultSpawnInfo[] DefaultSpawn;

        /// <summary>
        /// Must run before any path is used, since each path's Length and Directions come only from
        /// its Init.
        /// </summary>
        public void Initialize()
        {
            foreach (var path in Paths)
            {
                path.Init();
            }
        }
    }
}
