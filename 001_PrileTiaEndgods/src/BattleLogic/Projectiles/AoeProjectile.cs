/*
 * Moves a projectile in a straight line from its owner's position to a fixed point. On arrival it
 * applies the owning skill to every active hero that passes its filters inside the collision
 * radius. Init picks the point and warns the chosen targets through PreHit with the expected
 * flight time. Simulate is then called each tick and moves the projectile at Stats.Speed until it
 * is within one unit of the point, where it hits, raises the match's projectile-hit event and
 * flags itself for removal. Destroy drops the owner, match and stats references, so nothing may be
 * simulated after it.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    public class AoeProjectile : IProjectile
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        /// <summary>
        /// Destination captured once in Init; the projectile never follows a moving target.
        /// </summary>
        private Vector3D _targetLastPost;

        public AoeProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public uint UniqueId { get; private set; }
        public bool WantsRemove { get; protected set; }
        public Vector3D WorldPos { get; set; } 
        public ProjectileStats Stats { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition { get; private set; }
        public Vector3D TargetPosition { get; private set; }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.PlayerIndex;
            _owner = owner;
            _index = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            WorldPos = _owner.WorldPosition;
            
            // Only the first target's position sets the destination, but every listed target gets
            // PreHit. Example: a target 10 units away with Stats.Speed 20 gives a lag of 0.5
            // seconds.
            if (targets != null && targets.Count > 0)
            {
                _targetLastPost = targets[0].WorldPosition;
                var lagTime = (_targetLastPost - WorldPos).Length / Stats.Speed;
                foreach (var hero in targets)
                {
                    hero.PreHit(_owner, _index, _skillStats, lagTime);
                }
            }
            else
            {
                // With no targets the projectile flies Stats.MaxTravelDist world units along the
                // owner's facing.
                _targetLastPost = WorldPos + _owner.Direction*Stats.MaxTravelDist;
            }

            TargetPosition = _targetLastPost;
        }

        public void Simulate(float deltaTime)
        {
            if (WantsRemove) return;
            var offset = _targetLastPost - WorldPos;
            var len = offset.Length;
            if (len < 1) // Reached target
            {
                var collisionRadiusSqr = Stats.CollisionRadius*Stats.CollisionRadius;
                for (var i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    var hero = _match.ActiveHeroes[i];
                    // Ally here matches any hero of the owner's player, the owner included; Team
                    // excludes the owner by UniqueId.
                    var teamCheck = _skillStats.TargetType == BattleTargetFilter.Both ||
                                    hero == _owner && _skillStats.TargetType == BattleTargetFilter.Self ||
                                    hero.PlayerIndex == _owner.PlayerIndex && _skillStats.TargetType == BattleTargetFilter.Ally ||
                                    hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team ||
                                    hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy;

                    var laneCheck = _skillStats.LaneFilterType == BattleTargetLaneFilter.Both ||
                                    hero.LaneIndex == _owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                    hero.LaneIndex != _owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different;

                    // A hero is skipped only when its invisibility bits cover every bit of the
                    // skill Type; with Type 0b011 and invisibility 0b001 the hero can still be
                    // hit.
                    var invisibilityCheck = hero.CurrentInvisibility == 0 || (hero.CurrentInvisibility & _skillStats.Type) != _skillStats.Type;

                    // Compares squared lengths to avoid a square root; the hero's own collision
                    // radius is not counted.
                    var distanceCheck = (hero.WorldPosition - WorldPos).LengthSquare < collisionRadiusSqr;
                    if (teamCheck && laneCheck && invisibilityCheck && distanceCheck)
                    {
                        hero.OnHit(_owner, _index, _skillStats);
                    }
                }
                _owner.Match.RaiseProjectileHitEvent(UniqueId, Stats);
                WantsRemove = true;
                return;
            }
            // This runs only while not yet arrived, so len is non-zero; the step never passes
            // the destination.
            var step = Stats.Speed*deltaTime;
            // Example: Stats.Speed 20 and deltaTime 0.1 give a step of 2; with 5 units left the
            // projectile moves 2 units along the normalised offset, and with 1.5 left it snaps to
            // the destination.
            WorldPos = step >= len ? _targetLastPost : WorldPos + offset/len*step;
        }

        public void Destroy()
        {
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
