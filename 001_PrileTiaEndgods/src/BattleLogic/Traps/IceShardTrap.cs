/*
 * Drops a shard at a random spot on a random lane of the owner's player paths. After its delay, it
 * hits each qualifying hero that touches it during its duration. Init chooses the lane and
 * position and must run before Simulate. Simulate advances a timer, calls Detect while active and
 * raises WantsRemove after Delay plus Duration. Detect filters the match's active heroes by
 * target, lane, invisibility and distance. _ignoreList limits each hero to one hit for the trap's
 * whole lifetime, since entries are never removed.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    public class IceShardTrap : ITrap
    {
        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        /// <summary>
        /// This list is never emptied or trimmed, so a hero hit once is never hit again by this
        /// instance, even after leaving and re-entering.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();

        private float _timePassed;
        private float _timeSinceLastDetect;

        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;

        private PathInfo _path;

        public TrapInfo Info { get; private set; }
        public int TeamIndex { get; set; }
        public uint UniqueId { get; private set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }

        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        public IceShardTrap(TrapInfo info)
        {
            Info = info;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _attackIndex = attackIndex;
            _skillStats = _owner.Stats.Skills[attackIndex];
            _rangeSquared = _skillStats.Range * _skillStats.Range;

            PlayerIndex = owner.PlayerIndex;
            Random random = new Random();

            // Next's upper bound is exclusive, so three lanes give 0, 1 or 2. The laneIndex
            // argument to Init is not consulted.
            LaneIndex = random.Next(0, owner.Match.Map.LaneCount);
            // First throws if this player has no path for the drawn lane.
            _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
            // NextDouble returns a value in [0,1), which is used directly as the fraction along
            // the path. The shard can land anywhere from the path's start up to just before its
            // end.
            LanePosition = (float)random.NextDouble();
            WorldPosition = _path.GetPositionByPercentage(LanePosition);

            IsDirty = true;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed < Info.Delay)
            {
                return;
            }
            
            // wait for .. seconds
            if (_timePassed > Info.Duration + Info.Delay)
            {
                WantsRemove = true;
            }
            else
                Detect();
        }

        private void Detect()
        {
            BattleTargetFilter targetType = _skillStats.TargetType;
            // A hero is skipped when its invisibility flags contain every flag of this Type. For
            // example, a hero invisible to A and B ignores an A skill but not an A-and-C skill. A
            // Type of None is blocked by any invisibility, because masking with zero always
            // matches.
            BattleAttackType invisibilityType = _skillStats.Type;

            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                IHero currentHero = _owner.Match.ActiveHeroes[i];

                // Target filter
                bool isMatchTarget = 
                    targetType == BattleTargetFilter.None ||
                    (
                        (currentHero == _owner && targetType == BattleTargetFilter.Self) ||
                        (currentHero != _owner && targetType == BattleTargetFilter.AllExceptSelf) ||
                        (currentHero.PlayerIndex == _owner.PlayerIndex && currentHero.UniqueId != _owner.UniqueId && targetType == BattleTargetFilter.Ally) ||
                        (currentHero.TeamIndex == _owner.TeamIndex && currentHero.UniqueId != _owner.UniqueId && targetType == BattleTargetFilter.Team) ||
                        (currentHero.TeamIndex != _owner.TeamIndex && targetType == BattleTargetFilter.Enemy)
                    );

                bool isMatchLane = !(_skillStats.LaneFilterType != BattleTargetLaneFilter.None
                    && (currentHero.LaneIndex != LaneIndex || _skillStats.LaneFilterType != BattleTargetLaneFilter.Same)
                    && (currentHero.LaneIndex == LaneIndex || _skillStats.LaneFilterType != BattleTargetLaneFilter.Different)) || currentHero.LaneIndex == _owner.Match.Map.LaneCount;

                // Invisibility filter
                bool isMatchInvisibility = currentHero.CurrentInvisibility == BattleAttackType.None // no invisibility at all
                    || (currentHero.CurrentInvisibility != BattleAttackType.None
                    && !((currentHero.CurrentInvisibility & invisibilityType) == invisibilityType)); // hero has an invisibility

                bool isInRange = (currentHero.WorldPosition - WorldPosition).LengthSquare - Info.CollisionRadius * Info.CollisionRadius - currentHero.Stats.CollisionRadius * currentHero.Stats.CollisionRadius <= 1e-05f;

                // The hero must pass the target, lane, invisibility and distance tests and must
                // not be in the list. It is recorded right after the hit, so later ticks skip it.
                if (isInRange && isMatchTarget && isMatchLane && isMatchInvisibility && !_ignoreList.Contains(currentHero))
                {
                    currentHero.PreHit(_owner, _attackIndex, _skillStats, 0);
                    currentHero.OnHit(_owner, _attackIndex, _skillStats);
                    _ignoreList.Add(currentHero);
                }
            }
        }

        public void Remove()
        {
            // Drops the owner reference, which Detect dereferences.
            _owner = null;
        }
    }
}
