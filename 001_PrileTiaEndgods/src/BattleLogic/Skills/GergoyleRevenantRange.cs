/*
 * Ranged gargoyle skill that fires spawned projectiles at sorted targets and repeats its cycle
 * while the cooldown allows and targets remain. FindTargets fills and sorts the shared Targets
 * list, and Enter starts a cycle and the cooldown. At the end of each cycle Simulate either
 * restarts through Enter or sends the owner to its next state. At each hit time it calls Shoot
 * MaxUses times, which spreads projectiles over the front of Targets and removes targets as it
 * goes.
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
    public class GergoyleRevenantRange : ISkill
    {
        protected byte Index;
        protected readonly List<IHero> Targets = new List<IHero>();
        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;
        protected float RangeSquared;

        private float _cooldownStartTime;
        private float _currentCycleTime;
        private int _nextHitIndex;
        private HeroSort _sorter;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Index = index;
            Stats = stats;
            Owner = owner;
            Match = owner.Match;

            RangeSquared = Stats.Range * Stats.Range;
            _cooldownStartTime = float.MinValue;

            _sorter = new HeroSort();
            _sorter.Owner = owner;
            _sorter.Cond = BattleSortCondition.PriorityDistance;
        }

        public bool CanExecute()
        {
            // Only the cooldown is checked here, with no alive check or use count; MaxUses serves
            // as the shot count per hit.
            return Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown;
        }

        public bool WantsExecute()
        {
            FindTargets();
            return Targets.Count > 0;
        }



        public List<IHero> FindTargets()
        {
            Targets.Clear();
            for (var i = 0; i < Match.ActiveHeroes.Count; i++)
            {
                var other = Match.ActiveHeroes[i];
                var teamFilter = Stats.TargetType == BattleTargetFilter.All ||
                                 (Stats.TargetType == BattleTargetFilter.Self && other == Owner) ||
                                 (Stats.TargetType == BattleTargetFilter.Ally && other.PlayerIndex == Owner.PlayerIndex && other.UniqueId != Owner.UniqueId) ||
                                 (Stats.TargetType == BattleTargetFilter.Team && other.TeamIndex == Owner.TeamIndex && other.UniqueId != Owner.UniqueId) ||
                                 (Stats.TargetType == BattleTargetFilter.Enemy && other.TeamIndex != Owner.TeamIndex);
                var laneFilter = other.Stats.NoLaneCheck ? true : Stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                 (Stats.LaneFilterType == BattleTargetLaneFilter.Same && other.LaneIndex == Owner.LaneIndex) ||
                                 (Stats.LaneFilterType == BattleTargetLaneFilter.Different &&
                                  other.LaneIndex != Owner.LaneIndex);
                // Unblockable attacks ignore invisibility. The conditional's else branch is the
                // whole || expression, so other types keep the Artifact and invisibility-flag
                // rules.
                var invisibleFilter = Stats.Type == BattleAttackType.Unblockable ? true : other.CurrentInvisibility == 0 && Stats.Type != BattleAttackType.Artifact ||
                                      other.CurrentInvisibility != 0 &&
                                      !((other.CurrentInvisibility & Stats.Type) ==
                                        Stats.Type);

                var rangeCheck = false;
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var D = (Owner.WorldPosition - other.WorldPosition);
                    var distanceFront = Math.Abs(D.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    var sideDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    var distanceWidth = Math.Abs(D.ScalarProject(sideDirection)) - other.Stats.HalfWidth;

                    rangeCheck = distanceFront <= Stats.Range && distanceWidth < Stats.Range;
                }
                else
                {
                    var s = (other.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    rangeCheck = s <= RangeSquared;
                }

                var angleCheck = Stats.CosArc == -1f ||
                                 Vector3D.Dot(Owner.Direction, (other.WorldPosition - Owner.WorldPosition).Unit()) >=
                                 Stats.CosArc;

                // No WantsRemove test is made here, so heroes flagged for removal can still be
                // chosen.
                if (teamFilter && laneFilter && invisibleFilter && rangeCheck && angleCheck)
                { 
                    Targets.Add(other);
                }
            }

            Targets.Sort(_sorter);
            return Targets;
        }

        public void Enter()
        {
            _cooldownStartTime = Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // At the cycle end the skill loops in place: with the cooldown passed and targets
            // found, Enter resets the cycle and the cooldown; otherwise the owner moves on. If
            // Cooldown exceeds the time since Enter, CanExecute fails here and the state ends.
            if (_currentCycleTime >= Stats.CycleLength)
            {
                if (CanExecute())
                {
                    FindTargets();
                    if (Targets.Count > 0)
                    {
                        Enter();
                    }
                    else
                    {
                        Owner.GotoNextState();
                    }
                }
                else
                {
                    Owner.GotoNextState();
                }
            }

            var idx = _nextHitIndex;
            if (idx < Stats.Hits.Count &&
                _currentCycleTime > Stats.Hits[idx] * Stats.CycleLength)
            {
                // Each due hit fires MaxUses shots in one step. Shoot counts its shots in
                // _nextHitIndex from 0; the index then moves on to the next hit.
                _nextHitIndex = 0;
                for (var i = 0; i < Stats.MaxUses; i++)
                    Shoot();
                _nextHitIndex = idx + 1;
            }
        }

        protected virtual void Shoot()
        {
            // Later hits in the same cycle use what is left of Targets, which is refilled only by
            // FindTargets at the cycle end or in WantsExecute; once the list is emptied, further
            // shots do nothing.
            if (Targets == null || Targets.Count == 0)
                return;

            // Each shot spawns an object of Stats.SpawnType, given the current front target as its
            // only target.
            Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex, new List<IHero>()
            {
                Targets[0]
            });
            // Drops the front target once the shots still to fire no longer exceed the targets
            // left, so extra shots land on the front target. Example: MaxUses 3 and Targets [A,
            // B]: shot 0 has 3 > 2 and stays on A, shot 1 has 2 <= 2 and drops A, shot 2 has 1 <=
            // 1 and drops B, so A gets two projectiles and B one.
            if (Stats.MaxUses - _nextHitIndex <= Targets.Count)
            {
                Targets.RemoveAt(0);
            }
            _nextHitIndex++;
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
