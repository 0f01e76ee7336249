/*
 * Places a timed trap for a hero's skill and hits each qualifying hero once while it is active.
 * Init copies the owner's skill stats, picks a lane path and computes a fixed world position.
 * After that, Simulate is called each tick with elapsed time and, inside the window from Delay to
 * Delay plus Duration, runs Detect over the match's active heroes. Heroes already hit are kept in
 * an ignore list for the trap's lifetime, and WantsRemove signals that the window has ended.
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
    public class Trap : ITrap
    {
        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private float _timePassed;
        private float _timeSinceLastDetect;
        /// <summary>
        /// Heroes this trap has already hit; the list is never cleared, so a hero is hit at most
        /// once per trap even if it stays inside the area.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();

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

        public Trap(TrapInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// A laneIndex of -1 means the owner's lane and current path are used; any other value
        /// selects the map path matching the owner's player and that lane, and First throws if no
        /// such path exists.
        /// </summary>
        public void Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _attackIndex = attackIndex;
            _skillStats = _owner.Stats.Skills[attackIndex];
            _rangeSquared = _skillStats.Range * _skillStats.Range;
            PlayerIndex = owner.PlayerIndex;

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
                // The offset is authored relative to +Z; rotating it in the XZ plane by the angle
                // of the owner's facing keeps the trap at the same spot relative to where the
                // owner looks.
                var angle = Utilities.AngleBetween(new Vector3D(0, 0, 1), _owner.Direction);
                var offsetDir = Utilities.RotateVectorXZ(Info.WorldOffset, angle);
                WorldPosition = _owner.WorldPosition + offsetDir;
            }
            else
            {
                // Otherwise the trap sits on the path at the owner's lane position shifted by
                // SpawnOffsetFromOwner, in the path's percentage units.
                WorldPosition =
                    _path.GetPositionByPercentage(_owner.LanePosition + Info.SpawnOffsetFromOwner);
            }
            IsDirty = true;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            // Example: with Delay 0.5 and Duration 2, nothing happens until 0.5 seconds have
            // accumulated, Detect runs on every tick up to 2.5, and the first tick past 2.5 sets
            // WantsRemove, which then stays set.
            if (_timePassed < Info.Delay)
                return;

            if (_timePassed > Info.Duration + Info.Delay)
            {
                WantsRemove = true;
            }
            else
                Detect();
        }

        private void Detect()
        {
            var filter = _skillStats.TargetType;
            var attackType = _skillStats.Type;

            for (var i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                var hero = _owner.Match.ActiveHeroes[i];

                // The filter holds a single value, so at most one of these flags can be true for a
                // given hero; Ally and Team both exclude the owner by UniqueId.
                var targetAll = filter == BattleTargetFilter.All;
                var targetSelf = filter == BattleTargetFilter.Self && hero == _owner;
                var targetOthers = filter == BattleTargetFilter.AllExceptSelf && hero != _owner;
                var targetAlly = hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId &&
                                 filter == BattleTargetFilter.Ally;
                var targetTeam = hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId &&
                                 filter == BattleTargetFilter.Team;
                var targetEnemy = hero.TeamIndex != _owner.TeamIndex && filter == BattleTargetFilter.Enemy;

                var isInProperTarget = targetAll || targetSelf || targetOthers || targetAlly || targetTeam || targetEnemy;

                // A hero whose LaneIndex equals the map's LaneCount passes the lane check whatever
                // the lane filter is.
                var isInProperLane = _skillStats.LaneFilterType == BattleTargetLaneFilter.None ||
                                     (hero.LaneIndex == LaneIndex &&
                                      _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                                     || (hero.LaneIndex != LaneIndex &&
                                         _skillStats.LaneFilterType == BattleTargetLaneFilter.Different)
                                     || hero.LaneIndex == _owner.Match.Map.LaneCount;

                // Invisibility is a flag set: the hero stays targetable unless its flags include
                // this skill's attack type.
                var isTargetVisible = hero.CurrentInvisibility == BattleAttackType.None
                                      || (hero.CurrentInvisibility != BattleAttackType.None &&
                                          !hero.CurrentInvisibility.HasFlag(attackType));

                var distance = hero.WorldPosition - WorldPosition;
                // Compares the squared distance with the sum of the two squared collision radii,
                // plus a 1e-5 tolerance; with both radii 1, a hero counts as in range up to about
                // 1.414 units away.
                var isInRange = distance.LengthSquare - Info.CollisionRadius * Info.CollisionRadius -
                                hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <= 1e-5;

                if (isInRange && isInProperTarget && isInProperLane && isTargetVisible)
                {
                    if (!_ignoreList.Contains(hero))
                    {
                        // PreHit runs before OnHit, and the hero joins the ignore list only after
                        // both calls.
                        hero.PreHit(_owner, _attackIndex, _skillStats, 0);
                        hero.OnHit(_owner, _attackIndex, _skillStats);
                        _ignoreList.Add(hero);
                    }
                }
            }
        }
        /// <summary>
        /// Drops the owner reference; Simulate and Detect read the owner, so they must not be
        /// called after this.
        /// </summary>
        public void Remove()
        {
            _owner = null;
        }
    }
}
