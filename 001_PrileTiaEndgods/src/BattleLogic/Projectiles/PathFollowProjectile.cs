/*
 * Moves a projectile along a lane path as a 0-to-1 fraction and hits qualifying heroes that come
 * within range, up to a hit limit. Init resolves the path, the maximum fraction and the hit
 * budget. Each Simulate moves the projectile, stops it when the limit or the budget is used up,
 * rebuilds the candidate list through FindTargets and hits the candidates within range. Hit heroes
 * go into an ignore list, so they are neither warned nor hit again. Destroy spawns Stats.SpawnId
 * on the current lane when it is non-zero, then releases its references.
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
    public class PathFollowProjectile : IProjectile
    {
        private int _laneIndex;
        /// <summary>
        /// Candidates rebuilt each tick by FindTargets; only these are tested for contact.
        /// </summary>
        private readonly List<IHero> _targets = new List<IHero>();
        private readonly List<IHero> _ignoreList = new List<IHero>();
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;
        private PathInfo _path;

        private float _lanePosition;
        private float _maxLanePos;
        
        private int _remainingHits;

        public PathFollowProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public float Speed { get; set; }
        public bool WantsRemove { get; private set; }
        public Vector3D WorldPos { get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition { get { return _lanePosition; } }
        public int LaneIndex
        {
            get { return _laneIndex; }
            // Reads _owner.Match, so it can only be set after Init; it switches _path to the first
            // map path with this player and lane, and leaves _path unchanged if none matches.
            set 
            {
                _laneIndex = value;
                foreach (var p in _owner.Match.Map.Paths)
                {
                    if (p.PlayerIndex == PlayerIndex && p.LaneIndex == value)
                    {
                        _path = p;
                        return;
                    } 
                }
            }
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
            
            _maxLanePos = Utilities.Clamp(_lanePosition + Stats.MaxTravelDist, 0, 1);
            // MaxHits 0 means no limit; 3 allows three hits before removal.
            _remainingHits = Stats.MaxHits == 0 ? int.MaxValue : Stats.MaxHits;
            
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

            // Converts world speed to a path fraction per second, so Speed 5 over length 50 moves
            // 0.1 per second.
            Speed = Stats.Speed / _path.Length;
        }


        private void FindTargets()
        {
            _targets.Clear();
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];
                var teamCheck = _skillStats.TargetType == BattleTargetFilter.Both ||
                                hero == _owner && _skillStats.TargetType == BattleTargetFilter.Self ||
                                hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Ally ||
                                hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team ||
                                hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy;

                var laneCheck = _skillStats.LaneFilterType == BattleTargetLaneFilter.Both ||
                                hero.LaneIndex == _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                hero.LaneIndex != _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different;

                // Skipped only when the invisibility bits cover every bit of the skill Type.
                var invisibilityCheck = hero.CurrentInvisibility == 0 || (hero.CurrentInvisibility & _skillStats.Type) != _skillStats.Type;

                // Eligible heroes not yet hit are warned with PreHit on every tick they qualify,
                // not just once. Example lag: a hero at fraction 0.6, the projectile at 0.4 and
                // Speed 0.1 give 2 seconds.
                if (teamCheck && laneCheck && invisibilityCheck && !_ignoreList.Contains(hero))
                {
                    // The lag divides a path-fraction difference by the per-fraction Speed used
                    // for movement.
                    float lagTime = Mathf.Abs(_path.GetPercentageWithPosition(hero.WorldPosition, 0.01f) - LanePosition) / Speed;
                    
                    // Assembling attack
                    hero.PreHit(_owner, _index, _skillStats, lagTime);

                    _targets.Add(hero);
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            // Calculate new position
            _lanePosition += Speed * deltaTime;
            WorldPos = _path.GetPositionByPercentage(_lanePosition);

            // Out of range
            if (_lanePosition >= _maxLanePos || _remainingHits == 0)
            {
                // The budget check sees hits from the previous tick, so after the last allowed hit
                // the projectile still moves one more step before stopping.
                WantsRemove = true;
            }

            if (WantsRemove) return;

            // Search for new targets
            FindTargets();

            // Check projectile collision
            for (var i = 0; i < _targets.Count; i++)
            {
                var target = _targets[i];
                // Same squared test as the lane projectile but strict: a hero whose adjusted
                // squared distance equals the squared radius is not hit.
                var distanceCheck = (target.WorldPosition - WorldPos).LengthSquare -
                                    target.Stats.CollisionRadius*target.Stats.CollisionRadius <
                                    Stats.CollisionRadius*Stats.CollisionRadius;
                // The remaining-hits check stops further hits within the same tick once the budget
                // reaches zero.
                if (distanceCheck && _remainingHits > 0)
                {
                    target.OnHit(_owner, _index, _skillStats);
                    _remainingHits--;
                    _ignoreList.Add(target);
                }
            }
        }
        
        public void Destroy()
        {
            // A SpawnId of 0 means no follow-up spawn; otherwise the spawn is placed on the
            // current lane with no targets and a default position.
            if (Stats.SpawnId != 0)
            {
                _match.SpawnById(_owner, _index, Stats.SpawnType, Stats.SpawnId, _laneIndex, null, new Vector3D());
            }
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
