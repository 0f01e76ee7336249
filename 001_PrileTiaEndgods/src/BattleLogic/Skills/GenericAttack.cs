/*
 * Standard attack skill that picks valid heroes, sorts them by priority and distance, warns them
 * with PreHit when the attack starts, and lands OnHit at each configured hit time. CanExecute
 * requires the owner to be alive, a cooldown measured from the last Enter to have passed, and an
 * optional use limit not to be reached. WantsExecute fills Targets, which Enter then uses for
 * PreHit, so FindTargets must run before Enter. Simulate rescans targets at each hit and hands
 * control back through GotoNextState once the attack-speed-scaled cycle ends.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class GenericAttack : ISkill
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        /// <summary>
        /// Shared buffer reused by every FindTargets call; callers get this same list, not a copy.
        /// </summary>
        protected readonly List<IHero> Targets = new List<IHero>();
        protected readonly HeroSort Sorter = new HeroSort();

        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;
        protected float RangeSquared;
        
        /// <summary>
        /// Battle time of the last Enter. Starting at float.MinValue makes the first cooldown check
        /// pass, because any time minus it is a huge positive value.
        /// </summary>
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private byte _index;
        private int _nextHitIndex;
        /// <summary>
        /// CycleLength divided by the owner's attack speed multiplier: CycleLength 1.2 and
        /// multiplier 1.5 give 0.8. It is recomputed in Enter, so speed changes take effect from
        /// the next use.
        /// </summary>
        private float _cycleLenght;
        private int _useCount;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index; 
            Stats = stats;
            Owner = owner;
            Match = owner.Match;

            RangeSquared = Stats.Range * Stats.Range;
            _cooldownStartTime = float.MinValue;
            
            Sorter.Owner = owner;
            Sorter.Cond = BattleSortCondition.PriorityDistance;
            _cycleLenght = stats.CycleLength / owner.AttackSpeedMuliplier;
        }

        public bool CanExecute()
        {
            // MaxUses 0 means unlimited uses.
            return Owner.CurrentState != HeroStatus.Dead && Owner.Health > 0 && Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown &&
                (Stats.MaxUses == 0 || _useCount < Stats.MaxUses);
        }

        public virtual bool WantsExecute()
        {
            FindTargets();
            if (Targets.Count > 0)
            {
                return true;
            }

            return false;
        }

        public virtual List<IHero> FindTargets()
        {
            Targets.Clear();
            for (var i = 0; i < Match.ActiveHeroes.Count; i++)
            {
                if(IsValidTarget(Match.ActiveHeroes[i]))
                    Targets.Add(Match.ActiveHeroes[i]);
            }

            Targets.Sort(Sorter);
            return Targets;
        }

        protected bool IsValidTarget(IHero other)
        {
            var teamFilter = Stats.TargetType == BattleTargetFilter.All ||
                             (Stats.TargetType == BattleTargetFilter.Self && other == Owner) ||
                             (Stats.TargetType == BattleTargetFilter.Ally && other.PlayerIndex == Owner.PlayerIndex && other.UniqueId != Owner.UniqueId) ||
                             (Stats.TargetType == BattleTargetFilter.Team && other.TeamIndex == Owner.TeamIndex && other.UniqueId != Owner.UniqueId) ||
                             (Stats.TargetType == BattleTargetFilter.Enemy && other.TeamIndex != Owner.TeamIndex);
            var laneFilter = other.Stats.NoLaneCheck ? true : Stats.LaneFilterType == BattleTargetLaneFilter.All ||
                             (Stats.LaneFilterType == BattleTargetLaneFilter.Same && other.LaneIndex == Owner.LaneIndex) ||
                             (Stats.LaneFilterType == BattleTargetLaneFilter.Different &&
                              other.LaneIndex != Owner.LaneIndex);
            var invisibleFilter = other.CurrentInvisibility == 0 && Stats.Type != BattleAttackType.Artifact ||
                                  other.CurrentInvisibility != 0 &&
                                  !((other.CurrentInvisibility & Stats.Type) ==
                                    Stats.Type);

            if (!teamFilter || !laneFilter || !invisibleFilter || other.WantsRemove)
                return false;

            var toOther = other.WorldPosition - Owner.WorldPosition;
            // Unnormalised form of the facing test: dot(Direction, offset) >= CosArc × |offset|
            // matches a cosine comparison when Direction has unit length. A hero at the owner's
            // exact position gives 0 >= 0 and passes.
            var angleCheck = Stats.CosArc == -1f ||
                             Vector3D.Dot(Owner.Direction, toOther) >= Stats.CosArc * (float)Math.Sqrt(toOther.LengthSquare);


            var rangeCheck = false;

            // Rectangles measure front and side distances against the plain Range; other shapes
            // compare squared distance less both squared radii with RangeSquared.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var D = (Owner.WorldPosition - other.WorldPosition);
                var distanceFront = Math.Abs(D.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var sideDirection =
                    Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                var distanceWidth = Math.Abs(D.ScalarProject(sideDirection)) - other.Stats.HalfWidth;

                rangeCheck = distanceFront <= Stats.Range && distanceWidth < Stats.Range;
            }
            else
            {
                var s = (other.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                rangeCheck = s <= RangeSquared;
            }

            return angleCheck && rangeCheck;
        }

        public void Enter()
        {
            _cooldownStartTime = Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount++;

            // The PreHit lead time is Hits[0] times the unscaled CycleLength, or the whole
            // CycleLength when there are no hits. Example: CycleLength 1 and Hits[0] 0.4 give 0.4.
            var totalCycle = Stats.CycleLength;
            _cycleLenght = Stats.CycleLength / Owner.AttackSpeedMuliplier;
            
            if (Stats.Hits.Count > 0)
                totalCycle *= (this.Stats.Hits[0]);
            
            // Uses the Targets left by the last FindTargets call, normally the one made in
            // WantsExecute.
            foreach (var target in Targets)
            {
                target.PreHit(Owner, _index, Stats, totalCycle);
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // When the cycle is over the owner moves on, but the hit check below still runs in
            // this same step, so a hit due at the very end is not lost.
            if (_currentCycleTime >= _cycleLenght)
            {
                Owner.GotoNextState();
            }

            // Hit times are fractions of the scaled cycle: _cycleLenght 0.8 and Hits[0] 0.5 fire
            // once elapsed time passes 0.4. Targets are found again here, so the heroes hit can
            // differ from those given PreHit.
            if (_nextHitIndex < Stats.Hits.Count &&
                _currentCycleTime > Stats.Hits[_nextHitIndex] * _cycleLenght)
            {
                _nextHitIndex++;
                FindTargets();
                foreach (var target in Targets)
                {
                    target.OnHit(Owner, _index, Stats);
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // After this the instance holds no owner, stats or match, so this must be the last
            // call made on it.
            Owner = null;
            Stats = null;
            Match = null;
            Targets.Clear();
        }
    }
}
