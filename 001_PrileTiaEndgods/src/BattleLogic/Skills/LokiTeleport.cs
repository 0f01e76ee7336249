/*
 * Moves the owner to another lane after a fixed wait, keeping its position along the lane. Enter
 * counts the use and restarts the timer. Simulate waits until CycleLength seconds of delta time
 * have built up. Then FindNewLane picks the lane holding the fewest valid targets, and the owner
 * jumps there and leaves the state. IsValidTarget applies the skill's team, lane, visibility,
 * removal, cone and range filters to decide which heroes count toward a lane's crowding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class LokiTeleport : ISkill
    {
        private ILogger Logger = LoggerManager.GetCurrentLogger();

        private byte _index;
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private float _rangeSquared;
        private float _cooldownStartTime;
        private int _useCount;
        private bool _wantsExecute;
        private int _nextHitIndex;
        private IHero _attacker;
        private float _oldLanePos;
        private float _targetLanePos;
        private Vector3D _oldWorldPos;
        private bool _isTeleporting;

        readonly List<IHero> _targets = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _rangeSquared = _stats.Range * _stats.Range;
            _cooldownStartTime = float.MinValue;
        }

        /// <summary>
        /// A MaxUses of 0 means no limit on uses.
        /// </summary>
        public bool CanExecute() => _stats.MaxUses == 0 || _useCount < _stats.MaxUses;

        public bool WantsExecute()
        {
            // Always ready; CanExecute alone limits how often the teleport runs.
            return true;
        }
        public virtual int FindNewLane()
        {
            // Rebuilt on every call from the heroes that pass IsValidTarget right now.
            _targets.Clear();
            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
                if (IsValidTarget(_owner.Match.ActiveHeroes[i]))
                    _targets.Add(_owner.Match.ActiveHeroes[i]);

            // One entry for every lane, plus one more per target in its lane
            List<int> laneChoices = Enumerable.Range(0, _owner.Match.Map.LaneCount).ToList();
            // Example: 3 lanes and targets in lanes 0, 0 and 2 give counts of 3, 1 and 2, so lane
            // 1 is chosen.
            laneChoices.AddRange(_targets.Select(t => t.LaneIndex));

            // find the lane with the fewest heroes in it, and return the lane for the hero
            var newLane =  laneChoices
                .GroupBy(l => l)
                .Select(g => new {Lane = g.Key, Count = g.Count()})
                .OrderBy(m => m.Count)
                .Select(m => m.Lane)
                .FirstOrDefault();
            // OrderBy is stable and GroupBy keeps first-seen order, so ties go to the lowest lane
            // index; an empty list yields 0.
            return newLane;
        }

        protected bool IsValidTarget(IHero other)
        {
            // None accepts anyone, Self only the owner, Ally the owner's player's other heroes,
            // Team same-team heroes but the owner, Enemy any other team.
            var isValidTargetType = _stats.TargetType == BattleTargetFilter.None ||
                                    ((other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                     (other.PlayerIndex == _owner.PlayerIndex &&
                                      other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally) ||
                                     (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId &&
                                      _stats.TargetType == BattleTargetFilter.Team) ||
                                     (other.TeamIndex != _owner.TeamIndex &&
                                      _stats.TargetType == BattleTargetFilter.Enemy));

            bool isValidLaneType = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.None ||
                                   ((other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)                                    ||
                                    (other.LaneIndex != _owner.LaneIndex &&
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Different));
            // Invisibility and attack type are bit flags: an invisible hero is hidden only when
            // its flags cover every bit of the skill's type.
            bool isVisible = (other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact) ||
                         (other.CurrentInvisibility != 0 && (other.CurrentInvisibility & _stats.Type) != _stats.Type);
            var angleCheck = _stats.CosArc == -1 ||
                             Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >=
                             _stats.CosArc;
            // All cheap checks reject early, before any distance is worked out.
            if (!isValidTargetType || !isValidLaneType || !isVisible || other.WantsRemove || !angleCheck ) return false;
            bool distanceCheck = false;

            // Rectangle targets are measured along their facing and sideways, minus collision
            // radius and half width.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D relativePosition = _owner.WorldPosition - other.WorldPosition;
                float distanceFromFront =
                    Math.Abs(relativePosition.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                Vector3D perpendicular = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float distanceFromSide = Math.Abs(relativePosition.ScalarProject(perpendicular)) - other.Stats.HalfWidth;
                distanceCheck = distanceFromFront <= _stats.Range && distanceFromSide < _stats.Range;
            }
            else
            {
                // Subtracts both squared radii from the squared distance and compares with the
                // squared range set in Setup.
                float xSquare = ((other.WorldPosition - _owner.WorldPosition).LengthSquare -
                                _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                                other.Stats.CollisionRadius * other.Stats.CollisionRadius);
                distanceCheck = xSquare <= _rangeSquared;
            }

            return distanceCheck;
        }

        public void Enter()
        {
            Logger.DebugFormat("Teleport Enter {0}, {1}",_useCount,_isTeleporting);
            // Counted on entry, so a teleport still in progress already uses up one of MaxUses.
            _useCount++;
            _wantsExecute = false;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }
        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Waits the base CycleLength; attack speed does not shorten the wait.
            if (_currentCycleTime >= _stats.CycleLength )
            {
                var newLane = FindNewLane();
                
                // Keeps the current lane position and changes only the lane.
                _owner.SetPosition(_owner.LanePosition, newLane, false);
                _isTeleporting = false;
                _owner.GotoNextState();
                Logger.DebugFormat("Teleport done teleportation ");
            }
        }

        public void Exit()
        {
            // Immunity goes back to the stats value, not to whatever it was before Enter.
            _owner.CurrentImmunity = _owner.Stats.Immunity;
            _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
            Logger.DebugFormat("Teleport gotonextstate {0}, {1}",_owner.CurrentImmunity,_isTeleporting);
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
