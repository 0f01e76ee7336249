/*
 * Fires a volley of projectiles at the best-ranked targets in range at each hit time of a
 * repeating cycle. WantsExecute fills the shared Targets list through FindTargets before Enter
 * starts the cycle. Simulate fires each hit as MaxUses calls to Shoot, which uses up Targets from
 * the front. At each cycle end it restarts if the cooldown has passed and targets remain, and
 * otherwise leaves the state. _nextHitIndex serves as the hit cursor and, during a volley, as
 * Shoot's shot counter.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills {
    internal class RedBoy2Range : ISkill {
        protected byte Index;
        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;
        protected float RangeSquared;

        private float _cooldownStartTime;

        /// <summary>
        /// Filled by FindTargets and emptied by Shoot; Shoot relies on WantsExecute or the
        /// cycle-end refresh having filled it.
        /// </summary>
        protected readonly List<IHero> Targets = new List<IHero>();
        private float _currentCycleTime;
        private int _nextHitIndex;
        private HeroSort _sorter;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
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

        public bool CanExecute() {
            return Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown;
        }

        public bool WantsExecute() {
            FindTargets();
            return Targets.Count > 0;
        }

        public List<IHero> FindTargets() {
            Targets.Clear();
            for (var i = 0; i < Match.ActiveHeroes.Count; i++) {
                var otherHero = Match.ActiveHeroes[i];
                // Ally and Team exclude the owner by UniqueId; Self matches the owner by reference
                // only.
                var sameTeamNotMe = Stats.TargetType == BattleTargetFilter.Any ||
                                    (otherHero == Owner && Stats.TargetType == BattleTargetFilter.Self) ||
                                    (otherHero.PlayerIndex == Owner.PlayerIndex && otherHero.UniqueId != Owner.UniqueId &&
                                     Stats.TargetType == BattleTargetFilter.Ally) ||
                                    (otherHero.TeamIndex == Owner.TeamIndex && otherHero.UniqueId != Owner.UniqueId &&
                                     Stats.TargetType == BattleTargetFilter.Team) ||
                                    (otherHero.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);
                var correctLane = otherHero.Stats.NoLaneCheck || Stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                                  (otherHero.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                  (otherHero.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different);
                // Unblockable always passes. A visible hero passes unless the attack type is
                // Artifact; an invisible one passes unless its invisibility bits contain every bit
                // of the attack type.
                var correctStealth = Stats.Type == BattleAttackType.Unblockable ||
                                     (otherHero.CurrentInvisibility == 0 && Stats.Type != BattleAttackType.Artifact) ||
                                     (otherHero.CurrentInvisibility != 0 &&
                                      (otherHero.CurrentInvisibility & Stats.Type) != Stats.Type);

                var correctShape = false;
                // For rectangle heroes the offset is split into a part along the hero's facing and
                // a part across it (facing crossed with world up). CollisionRadius comes off the
                // first part and HalfWidth off the second, and each remainder must be within
                // Range.
                if (otherHero.Stats.ShapeType == HeroShapeType.Rectangle) {
                    var diff = Owner.WorldPosition - otherHero.WorldPosition;
                    var dist = System.Math.Abs(diff.ScalarProject(otherHero.Direction)) - otherHero.Stats.CollisionRadius;
                    var perp = Vector3D.CrossProduct(otherHero.Direction, new Vector3D(0f, 1f, 0f)).Unit();
                    var widthDist = System.Math.Abs(diff.ScalarProject(perp)) - otherHero.Stats.HalfWidth;
                    correctShape = dist <= Stats.Range && widthDist < Stats.Range;
                } else {
                    // Round heroes subtract both squared radii from the squared centre distance:
                    // centres 5 apart with radii 1 and 2 give 25 - 1 - 4 = 20, which passes for
                    // Range 4.5 (20.25).
                    var distSquared = (otherHero.WorldPosition - Owner.WorldPosition).LengthSquare -
                                      (Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius) -
                                      (otherHero.Stats.CollisionRadius * otherHero.Stats.CollisionRadius);
                    correctShape = distSquared <= RangeSquared;
                }

                // CosArc of -1 turns off the arc test. The offset is normalised, so the dot
                // product does not depend on distance.
                var correctDirection = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, (otherHero.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                if (sameTeamNotMe && correctLane && correctStealth && correctShape && correctDirection)
                    Targets.Add(otherHero);
            }

            // The order comes from the sorter set up with PriorityDistance, so Targets[0] is the
            // first target Shoot aims at.
            Targets.Sort(_sorter);

            return Targets;
        }

        public void Enter() {
            _cooldownStartTime = Match.GetTimeSinceBattleStart();

            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;

            // At cycle end the cast repeats only if the cooldown has passed and a fresh
            // FindTargets finds someone. Enter resets the clock and the hit cursor, so the next
            // volley waits for the hit times again.
            if (_currentCycleTime >= Stats.CycleLength) {
                if (CanExecute()) {
                    FindTargets();
                    if (Targets.Count > 0) {
                        Enter();
                    } else {
                        Owner.GotoNextState();
                    }
                } else {
                    Owner.GotoNextState();
                }
            }

            // Each hit time is a fraction of CycleLength. Crossing one fires all MaxUses shots in
            // the same frame; Shoot counts its shots in _nextHitIndex from 0, and the index then
            // moves on to the next hit.
            var idx = _nextHitIndex;
            if (idx < Stats.Hits.Count && _currentCycleTime > Stats.Hits[idx] * Stats.CycleLength) {
                _nextHitIndex = 0;
                for (var i = 0; i < Stats.MaxUses; i++)
                    Shoot(i);
                _nextHitIndex = idx + 1;
            }
        }

        protected virtual void Shoot(int i) {
            if (Targets.Count == 0) return;

            // Shots spread evenly over 360: MaxUses 4 gives 0, 90, 180 and 270 in the X component.
            var angle = (360f / Stats.MaxUses) * i;
            Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex,
                new List<IHero> { Targets[0] }, new Vector3D(angle, 0, 0));

            // Drops the front target once the shots left, counting this one, are no more than the
            // targets left, so the last shots go to different targets. With MaxUses 4 and targets
            // A and B, shots 0 to 2 go to A, which is dropped after shot 2, and shot 3 goes to B.
            if (Stats.MaxUses - _nextHitIndex <= Targets.Count) {
                Targets.RemoveAt(0);
            }
            
            _nextHitIndex++;
        }

        public void Exit() {
        }

        public void Destroy() {
            Owner = null;
            Stats = null;
            Match = null;
            Targets.Clear();
        }
    }
}
