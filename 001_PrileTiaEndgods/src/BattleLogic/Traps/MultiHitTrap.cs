/*
 * Places an area near its owner and, after its delay, hits qualifying heroes either on every tick
 * or only at moments listed in optional extra data. Init sets the owner, skill, lane, path and
 * position, and converts Info.Extra into MultiHitTrapExtraInfo. Simulate then advances the timers
 * and calls Detect. Detect keeps no record of earlier hits, so a hero inside is struck on every
 * call.
 */
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    /// <summary>
    /// Hits holds fractions of CycleLength. For example, CycleLength 2 with Hits [0.25, 0.75] gives
    /// hit moments 0.5 and 1.5 after the delay ends.
    /// </summary>
    public class MultiHitTrapExtraInfo
    {
        public float CycleLength;
        public List<float> Hits;
    }
    public class MultiHitTrap : ITrap
    {
        private float _timePassed;
        private float _timeSinceLastDetect;

        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;

        private PathInfo _path;
        private MultiHitTrapExtraInfo _extra;

        /// <summary>
        /// Time since the delay ended. It is never reset, so the listed hits play once rather than
        /// repeating.
        /// </summary>
        private float _currentCycleTime;
        /// <summary>
        /// Index of the next entry in Hits that has not fired yet.
        /// </summary>
        private int _nextHitIndex;

        public TrapInfo Info { get; private set; }
        public int TeamIndex { get; set; }
        public uint UniqueId { get; private set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }

        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        public MultiHitTrap(TrapInfo info)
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

            // -1 uses the owner's lane and current path. Otherwise it uses this player's path for
            // the given lane, and First throws if there is none.
            if (laneIndex == -1)
            {
                LaneIndex = _owner.LaneIndex;
                _path = _owner.CurrentPath;
            }
            else
            {
                LaneIndex = laneIndex;
                _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == laneIndex);
            }

            // The trap goes either at an offset from the owner turned to the owner's facing, or at
            // a point on the path shifted from the owner's lane percentage by
            // SpawnOffsetFromOwner.
            if (Info.UseWorldOffset)
            {
                float angle = Utilities.AngleBetween(new Vector3D(0, 0, 1), _owner.Direction);
                Vector3D offset = Utilities.RotateVectorXZ(Info.WorldOffset, angle);
                WorldPosition = _owner.WorldPosition + offset;
            }
            else
            {
                WorldPosition = _path.GetPositionByPercentage(_owner.LanePosition + Info.SpawnOffsetFromOwner);
            }
            IsDirty = true;

            // Serializing and deserializing again turns whatever object Extra holds into the typed
            // class. Without Extra, _extra stays null and Simulate detects on every active tick.
            if (Info.Extra != null)
                _extra = JsonConvert.DeserializeObject<MultiHitTrapExtraInfo>(JsonConvert.SerializeObject(Info.Extra));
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
            else if (_extra != null)
            {
                // Time is counted only on active ticks, so the Hits moments are measured from the
                // end of the delay.
                _currentCycleTime += deltaTime;
                // At most one entry fires per tick: if a long tick passes two moments, the second
                // fires on the next tick. Once every entry has fired, nothing more is detected
                // before expiry.
                if (_nextHitIndex < _extra.Hits.Count
                        && _currentCycleTime > _extra.Hits[_nextHitIndex] * _extra.CycleLength)
                {
                    _nextHitIndex++;
                    Detect();
                }
            }
            else
            {
                // With no extra data, each active tick hits every qualifying hero in range.
                Detect();
            }
        }

        private void Detect()
        {
            // Self is matched by reference, and Ally and Team exclude the owner by UniqueId.
            BattleTargetFilter targetType = _skillStats.TargetType;
            // Heroes whose invisibility covers every flag of this skill's Type are left out.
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

                // Same or Different restricts hits to this trap's lane or to the other lanes. A
                // hero on lane index LaneCount always passes.
                bool isMatchLane = !(_skillStats.LaneFilterType != BattleTargetLaneFilter.None
                    && (currentHero.LaneIndex != LaneIndex || _skillStats.LaneFilterType != BattleTargetLaneFilter.Same)
                    && (currentHero.LaneIndex == LaneIndex || _skillStats.LaneFilterType != BattleTargetLaneFilter.Different)) || currentHero.LaneIndex == _owner.Match.Map.LaneCount;

                // Invisibility filter
                bool isMatchInvisibility = currentHero.CurrentInvisibility == BattleAttackType.None // no invisibility at all
                    || (currentHero.CurrentInvisibility != BattleAttackType.None
                    && !((currentHero.CurrentInvisibility & invisibilityType) == invisibilityType)); // hero has an invisibility

                // Squared distance is compared with the sum of squared radii. A trap radius of 3
                // and a hero radius of 4 give 9 + 16 = 25, so the hero counts as inside up to
                // distance 5.
                bool isInRange = (currentHero.WorldPosition - WorldPosition).LengthSquare - Info.CollisionRadius * Info.CollisionRadius - currentHero.Stats.CollisionRadius * currentHero.Stats.CollisionRadius <= 1e-05f;

                // No ignore list is kept, so the same hero can be hit by every Detect call.
                if (isInRange && isMatchTarget && isMatchLane && isMatchInvisibility)
                {
                    currentHero.PreHit(_owner, _attackIndex, _skillStats, 0);
                    currentHero.OnHit(_owner, _attackIndex, _skillStats);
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
