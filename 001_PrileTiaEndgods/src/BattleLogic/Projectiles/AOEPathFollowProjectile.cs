/*
 * Moves an area-of-effect projectile along a map path, measured as a fraction from 0 to 1, and
 * hits heroes in bursts. Init reads the owner's skill and path and turns world speed into
 * path-fraction speed. Each Simulate step advances along the path and rebuilds the candidate list
 * through FindTargets. When a candidate comes close, it calls Detect. Detect hits every candidate
 * inside the collision radius and adds each one to an ignore list that FindTargets also reads, so
 * a hero is hit once per projectile. Destroy may spawn a follow-up entity and then drops its
 * references.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    public class AOEPathFollowProjectile : IProjectile
    {
        // Properties
        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public float Speed { get; set; }
        public bool WantsRemove { get; private set; }
        public Vector3D WorldPos { get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition
        {
            get
            {
                return _lanePosition;
            }
        }

        /// <summary>
        /// Setting the lane also swaps the path to the first map path that belongs to this
        /// projectile's PlayerIndex and the given lane. If no path matches, the previous path
        /// stays. The setter reads _owner, so Init must have run first.
        /// </summary>
        public int LaneIndex
        {
            get
            {
                return _laneIndex;
            }
            set
            {
                _laneIndex = value;
                foreach (var p in _owner.Match.Map.Paths)
                {
                    if (p.PlayerIndex == PlayerIndex && p.LaneIndex == value)
                    {
                        _path = p;
                        break;
                    }
                }
            }
        }

        private int _laneIndex;

        // Base

        private List<IHero> _targets = new List<IHero>();

        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;

        private List<IHero> _ignoreList = new List<IHero>();
        // Lane

        private PathInfo _path;
        private float _lanePosition;
        /// <summary>
        /// End of travel as a path fraction, clamped to the range 0 to 1.
        /// </summary>
        private float _maxLanePos;

        /// <summary>
        /// Bursts left before removal; each Detect call triggered from Simulate uses one.
        /// </summary>
        private int _remainingHits;

        public AOEPathFollowProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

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

            // MaxTravelDist is added to a path fraction, so it is a fraction too. Starting at 0.2
            // with MaxTravelDist 0.5 ends at 0.7, while 0.8 + 0.5 clamps to 1.
            _maxLanePos = Utilities.Clamp(_lanePosition + Stats.MaxTravelDist, 0, 1);
            // MaxHits 0 becomes int.MaxValue, so zero means an unlimited number of bursts.
            _remainingHits = Stats.MaxHits == 0 ? int.MaxValue : Stats.MaxHits;
            _ignoreList.Clear();

            // A lane of -1 means the projectile follows the owner's current lane and path.
            // Otherwise First throws InvalidOperationException when no path matches this player
            // and lane.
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

            // Converts world units per second into path fraction per second. Speed 10 on a path of
            // length 200 gives 0.05, so a trip of 0.5 takes 10 seconds.
            Speed = Stats.Speed / _path.Length;
        }

        /// <summary>
        /// Rebuilds the candidate list every step, leaving out heroes already hit by this
        /// projectile.
        /// </summary>
        private void FindTargets()
        {
            _targets.Clear();
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];

                var targetAll = _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Default;
                var targetSelf = hero == _owner && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Self;
                var targetAlly = hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Ally;
                var targetTeam = hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Team;
                var targetEnemy = hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Enemy;

                var laneAny = _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Default;
                var laneSame = hero.LaneIndex == _laneIndex && _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Same;
                var laneDifferent = hero.LaneIndex != _laneIndex && _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Different;

                // A hero counts as visible unless its invisibility flags cover every bit of the
                // skill's Type.
                var isVisible = hero.CurrentInvisibility == BattleInvisibilityType.None || (hero.CurrentInvisibility != BattleInvisibilityType.None && (hero.CurrentInvisibility & _skillStats.Type) != _skillStats.Type);

                bool conditionTypeMet = targetAll || targetSelf || targetAlly || targetTeam || targetEnemy;
                bool conditionLaneMet = laneAny || laneSame || laneDifferent;

                // Invisibility condition must NOT be met!

                if (conditionTypeMet && conditionLaneMet && isVisible && !_ignoreList.Contains(hero))
                {
                    // Estimated arrival time passed to PreHit divides a path-fraction gap by the
                    // path-fraction speed.
                    float duration = Mathf.Abs(_path.GetPercentageWithPosition(hero.WorldPosition) - LanePosition) / Speed;

                    // FindTargets runs every step, so a candidate gets PreHit again on each step
                    // until it is hit and lands in the ignore list. Example: a hero at 0.6, the
                    // projectile at 0.4 and Speed 0.05 give 0.2 / 0.05 = 4 seconds.
                    hero.PreHit(_owner, _index, _skillStats, duration);
                    _targets.Add(hero);
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            // Position advances before the removal check, so WorldPos is updated on the final step
            // as well. Once removal is flagged, the target search is skipped.
            _lanePosition += Speed * deltaTime;
            WorldPos = _path.GetPositionByPercentage(_lanePosition);

            if (_lanePosition >= _maxLanePos || _remainingHits == 0) WantsRemove = true;

            if (WantsRemove) return;

            FindTargets();

            for (int i = 0; i < _targets.Count; i++)
            {
                var hero = _targets[i];

                // The first candidate within 5 world units triggers a full area check, which
                // uses one hit, so at most one hit is used per step.
                if ((hero.WorldPosition - WorldPos).Length < 5.0f && _remainingHits > 0)
                {
                    Detect();

                    _remainingHits--;
                    break;
                }
            }
        }

        public void Detect()
        {
            // Distances are compared squared, which avoids a square root. The trigger in Simulate
            // uses a fixed 5 units, while the hits here use CollisionRadius.
            float squaredColRadius = Stats.CollisionRadius * Stats.CollisionRadius;
            for (int i = 0; i < _targets.Count; i++)
            {
                var hero = _targets[i];

                var targetAll = _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Default;
                var targetSelf = hero == _owner && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Self;
                var targetAlly = hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Ally;
                var targetTeam = hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Team;
                var targetEnemy = hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Enemy;

                var laneAny = _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Default;
                // Here the Same and Different lane tests use the owner's current lane index rather
                // than _laneIndex.
                var laneSame = hero.LaneIndex == _owner.LaneIndex && _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Same;
                var laneDifferent = hero.LaneIndex != _owner.LaneIndex && _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Different;

                var isVisible = hero.CurrentInvisibility == BattleInvisibilityType.None || (hero.CurrentInvisibility != BattleInvisibilityType.None && (hero.CurrentInvisibility & _skillStats.Type) != (_skillStats.Type));

                float sqrDist = (hero.WorldPosition - WorldPos).LengthSquare;

                bool conditionTypeMet = targetAll || targetSelf || targetAlly || targetTeam || targetEnemy;
                bool conditionLaneMet = laneAny || laneSame || laneDifferent;
                bool conditionDistMet = sqrDist < squaredColRadius;

                if (conditionTypeMet && conditionLaneMet && isVisible && conditionDistMet)
                {
                    hero.OnHit(_owner, _index, _skillStats);

                    // Adding the hero to the ignore list keeps it out of every later FindTargets
                    // pass, so each hero is hit at most once by this projectile.
                    _ignoreList.Add(hero);
                }
            }

            // The hit event is raised once per burst, even when no candidate was inside the
            // collision radius.
            _owner.Match.RaiseProjectileHitEvent(UniqueId, Stats);
        }

        public void Destroy()
        {
            // The spawn reads _match and _owner, so it must run before they are nulled. After
            // Destroy, Stats is null and the object cannot be simulated again.
            if (Stats.SpawnId != 0)
                _match.SpawnById(_owner, _index, Stats.SpawnType, Stats.SpawnId, _laneIndex);

            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
