/*
 * Projectile configuration: class name, speed and collision radius, travel limit and hit count,
 * what it spawns, and the asset, effect and sound names used for display.
 */
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Domain.Battle
{
    public class ProjectileStats
    {
        public string Class;
        public int ProjectileId;
        public float Speed;
        public float CollisionRadius;
        public float MaxTravelDist;
        public BattleSpawnType SpawnType;
        public int SpawnId;
        public string Bundle;
        public string Prefab;
        public int MaxHits;
        public string OnHitFx;
        public string OnHitSound;
    }
}
