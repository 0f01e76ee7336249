/*
 * Spawns a hit zone either at a rotated offset from the owner or at a point along a lane path.
 * Between its delay and delay plus duration, it hits every hero inside its collision radius that
 * passes target, lane and visibility tests. Init must run before Simulate, because it fixes the
 * owner, skill stats, player, lane, path and position that Detect reads. Simulate drives Detect
 * each tick, and the ignore list gives each hero PreHit and OnHit at most once per trap. Remove
 * drops the owner reference, after which Detect can no longer run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    public class ValkyrieTrap : ITrap
    {
        public TrapInfo Info { get; private set; }

        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }

        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private readonly List<IHero> _ignoreList = new List<IHero>();

        private float _timePassed;
        private float _timeSinceLastDetect;

        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;
        private PathInfo _path;

        public ValkyrieTrap(TrapInfo info)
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

            // A lane of -1 means the owner's own lane and current path. Any other value looks up
            // the owner player's path for that lane, and First throws InvalidOperationException
            // when no path matches.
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

            if (Info.UseWorldOffset)
            {
                // The heading is measured from the +Z axis to the owner's facing, so the
                // configured offset is expressed in the owner's frame. An owner facing +Z gets the
                // offset unrotated.
                float heading = Utilities.AngleBetween(new Vector3D(0, 0, 1), _owner.Direction);
                Vector3D rotated = Utilities.RotateVectorXZ(Info.WorldOffset, heading);

                WorldPosition = _owner.WorldPosition + rotated;
            }
            else
            {
                // The owner's lane position and the spawn offset are summed as a path percentage,
                // shifting the zone along the path from the owner by that offset.
                WorldPosition = _path.GetPositionByPercentage(_owner.LanePosition + Info.SpawnOffsetFromOwner);
            }

            IsDirty = true;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed < Info.Delay)
                return;

            // There is no hit limit or detect interval here. Each tick inside the window runs
            // Detect, and the tick that passes the end only flags removal. With Delay 0.5 and
            // Duration 2, detection covers timePassed from 0.5 to 2.5.
            if (_timePassed > Info.Duration + Info.Delay)
            {
                WantsRemove = true;
            }
            else
                Detect();
        }

        private void Detect()
        {
            BattleTargetFilter filter = _skillStats.TargetType;
            BattleAttackType attackType = _skillStats.Type;

            for (int j = 0; j < _owner.Match.ActiveHeroes.Count; j++)
            {
                IHero hero = _owner.Match.ActiveHeroes[j];

                // Ally matches the owner's player and Team matches its team, both excluding the
                // owner by UniqueId. AllExceptSelf takes everyone but the owner, and unlisted
                // filters fail every hero.
                bool teamMatch = filter == BattleTargetFilter.All ||
                                 hero == _owner && filter == BattleTargetFilter.Self || hero != _owner && filter == BattleTargetFilter.AllExceptSelf ||
                                 hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId && filter == BattleTargetFilter.Ally ||
                                 hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId && filter == BattleTargetFilter.Team ||
                                 hero.TeamIndex != _owner.TeamIndex && filter == BattleTargetFilter.Enemy;

                // A hero whose LaneIndex equals the map's LaneCount passes whatever the lane
                // filter is.
                bool laneTypeMatch = _skillStats.LaneFilterType == BattleTargetLaneFilter.None ||
                                     (hero.LaneIndex == LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                     (hero.LaneIndex != LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different) ||
                                     hero.LaneIndex == _owner.Match.Map.LaneCount;

                // A hero stays targetable unless its invisibility flags contain every bit of the
                // skill's attack type.
                bool invisibilityCheck = hero.CurrentInvisibility == BattleAttackType.None ||
                                         hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & attackType) != attackType;

                // Only the trap's radius counts here, not the hero's. With radius 2, a hero is hit
                // when its centre lies within 2 units.
                bool rangeCheck = (hero.WorldPosition - WorldPosition).LengthSquare - Info.CollisionRadius * Info.CollisionRadius <= 0.00001f;
                
                if (rangeCheck && teamMatch && laneTypeMatch && invisibilityCheck)
                {
                    // The hero is ignored from now on whatever OnHit returns, so each hero is
                    // struck once per trap.
                    if (!_ignoreList.Contains(hero))
                    {
                        hero.PreHit(_owner, _attackIndex, _skillStats);
                        hero.OnHit(_owner, _attackIndex, _skillStats);
                        _ignoreList.Add(hero);
                    }
                }
            }
        }

        public void Remove()
        {
            // Simulate must not reach Detect after this, since Detect dereferences the owner.
            _owner = null;
        }
    }
}
