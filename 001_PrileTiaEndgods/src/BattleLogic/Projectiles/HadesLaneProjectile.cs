/*
 * Runs a projectile along a lane path by advancing a 0-to-1 fraction of the path, and hits each
 * qualifying hero it touches at most once. Init resolves the path and converts Stats.Speed into a
 * fraction per second. Simulate moves the projectile, flags removal once the fraction reaches the
 * clamped maximum, and checks every active hero through CanAttack, recording hits in an ignore
 * list. Destroy always asks the match to spawn Stats.SpawnId on the projectile's lane before
 * releasing its references.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;
using UnityEngine;

namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    public class HadesLaneProjectile : IProjectile
    {
        private int _laneIndex;
        /// <summary>
        /// Heroes already hit; keeps a hero from being hit again on later ticks.
        /// </summary>
        private readonly List<IHero> _ignore = new List<IHero>();
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;
        private PathInfo _path;

        private float _lanePosition;
        private float _maxLanePos;

        private double _rangeSquared;

        public HadesLaneProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get { return _laneIndex; } set { _laneIndex = value; } }
        public float LanePosition
        { get { return _lanePosition; } }
        public float Speed { get; set; }
        public bool WantsRemove { get; private set; }
        public Vector3D WorldPos { get; set; }
        public bool IsOnLane { get; private set; }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.PlayerIndex;
            _owner = owner;
            _index = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            _lanePosition = _owner.LanePosition;
            WorldPos = _owner.WorldPosition;
            IsOnLane = true;
            
            // Stats.MaxTravelDist is treated as a path fraction here; starting from 0.8 with 0.5,
            // the limit is clamped to 1.
            _maxLanePos = Utilities.Clamp(_lanePosition + Stats.MaxTravelDist, 0, 1);
            
            // -1 means use the owner's current lane and path; otherwise the path is the one for
            // this player and lane, and First throws if none exists.
            if (laneIndex == -1)
            {
                _laneIndex = _owner.LaneIndex;
                _path = _owner.CurrentPath;
            }
            else
            {
                _laneIndex = laneIndex;
                _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == laneIndex);
            }

            // Example: Stats.Speed 5 over a path of length 50 gives 0.1 of the path per second.
            Speed = Stats.Speed / _path.Length;
            _rangeSquared = Stats.CollisionRadius * Stats.CollisionRadius;
        }


        private bool CanAttack(IHero other)
        {
            var teamCheck = _skillStats.TargetType == BattleTargetFilter.Both ||
                            other == _owner && _skillStats.TargetType == BattleTargetFilter.Self ||
                            other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Ally ||
                            other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team ||
                            other.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy;

            // Only the Same lane filter can pass; with Both or Different every hero fails.
            var laneCheck = other.LaneIndex == _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same;

            // Stricter than a full-bit match: any bit shared between the hero's invisibility and
            // the skill Type hides the hero.
            var invisibilityCheck = other.CurrentInvisibility == 0 || (other.CurrentInvisibility & _skillStats.Type) == 0;

            if (!teamCheck || !laneCheck || !invisibilityCheck) return false;

            // The hero's collision radius is subtracted as a square from the squared distance before
            // comparing with the squared projectile radius.
            var rangeCheck = (other.WorldPosition - WorldPos).LengthSquare - other.Stats.CollisionRadius*other.Stats.CollisionRadius <= _rangeSquared;

            // With distance 3, hero radius 2 and projectile radius 2, the range check compares 9 -
            // 4 = 5 against 4, so this returns false.
            return teamCheck && laneCheck && invisibilityCheck && rangeCheck;
        }

        public void Simulate(float deltaTime)
        {
            if (WantsRemove) return;
            
            // Calculate new position
            _lanePosition += Speed * deltaTime;
            WorldPos = _path.GetPositionByPercentage(_lanePosition);

            // Out of range
            if (_lanePosition >= _maxLanePos)
            {
                // Removal is only flagged; the collision pass below still runs on this final tick
                // at the new position.
                WantsRemove = true;
            }

            // Check projectile collision
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];
                if (CanAttack(hero) && !_ignore.Contains(hero))
                {
                    // PreHit gets zero lag because the hit follows immediately in the same call.
                    hero.PreHit(_owner, _index, _skillStats, 0);
                    hero.OnHit(_owner, _index, _skillStats);
                    _ignore.Add(hero);
                }
            }
        }

        public void Destroy()
        {
            _match.SpawnById(_owner, _index, Stats.SpawnType, Stats.SpawnId, _laneIndex, null, new Vector3D());
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
