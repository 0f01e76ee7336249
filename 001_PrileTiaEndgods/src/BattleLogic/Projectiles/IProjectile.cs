/*
 * Declares a projectile's contract: stats, team, player and lane indices, speed, world and lane
 * position, a read-only removal flag, and Init, Simulate and Destroy.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    public interface IProjectile
    {
        ProjectileStats Stats { get; }

        /// <summary>
        /// A uint id, wider than the ushort id of heroes.
        /// </summary>
        uint UniqueId { get; }

        int TeamIndex { get; set; }

        int PlayerIndex { get; set; }

        int LaneIndex { get; set; }

        float Speed { get; set; }

        bool WantsRemove { get; }

        Vector3D WorldPos { get; set; }

        bool IsOnLane { get; }

        float LanePosition { get; }

        void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos);

        void Simulate(float deltaTime);

        void Destroy();
    }
}
