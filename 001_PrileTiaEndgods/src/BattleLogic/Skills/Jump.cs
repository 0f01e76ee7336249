/*
 * Moves the owner along its lane path as a charge, hidden by Undetectable immunity and
 * invisibility while it lasts, and strikes heroes at set fractions of each cycle. CanExecute gates
 * on cooldown, use count and the lane end. WantsExecute checks for any hero within the stats
 * Range, while FindTargets gathers the heroes actually struck within the Extra Range. Simulate
 * advances the position every frame, fires hits, and at cycle end either re-enters or passes to
 * the owner's next state. Exit puts back the saved immunity and invisibility.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using Newtonsoft.Json;
using System;

namespace PrileTia.Endgods.BattleLogic.Skills {
    /// <summary>
    /// Typed form of the Extra data. Range is the reach of each strike, separate from the stats
    /// Range used to decide whether to jump at all.
    /// </summary>
    public class JumpInfo {
        public int Range;
    }
    public class Jump : ISkill {
        private HeroSkillStats _stats;
        private IHero _owner;
        private byte _index;
        private Match _match;
        /// <summary>
        /// Battle time at the last Enter. It starts at float.MinValue so the first cooldown check
        /// passes.
        /// </summary>
        private float _cooldownStartTime;

        private BattleAttackType _oldImmunity;
        private BattleAttackType _oldInvisibility;

        private List<IHero> _targets = new List<IHero>();
        /// <summary>
        /// Squared Extra Range for strikes. It stays 0 when Extra is null, so only round heroes
        /// whose squared gap is at most 0 are then struck.
        /// </summary>
        private float _AttackingrangeSquared;
        private float _chargeSpeed;
        private float _currentCycleTime;
        private int _useCount;
        private int _nextHitIndex;
        /// <summary>
        /// Squared stats Range, used only by WantsExecute.
        /// </summary>
        private float rangeSquared;

        JumpInfo _jump;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            this._index = index;
            this._owner = owner;
            this._stats = stats;
            this._match = owner.Match;

            this.rangeSquared = stats.Range * stats.Range;
            _cooldownStartTime = float.MinValue;

            // Dividing by the path length turns ChargeSpeed into lane-position units per second,
            // the units Simulate adds to LanePosition. A ChargeSpeed of 10 on a path of length 50
            // gives 0.2 per second.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            if (_stats.Extra!=null) {
                _jump =JsonConvert.DeserializeObject<JumpInfo>(JsonConvert.SerializeObject(_stats.Extra));
                this._AttackingrangeSquared = _jump.Range*_jump.Range;
            }


        }

        /// <summary>
        /// A MaxUses of 0 means no cap. A LanePosition of 0.99999 or beyond blocks the skill, so
        /// the charge stops near the path's end.
        /// </summary>
        public bool CanExecute() {
            return (_match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown) 
                && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses)
                && _owner.LanePosition < 0.99999f;
        }

        /// <summary>
        /// Returns true at the first hero passing every test, without filling _targets. Its
        /// invisibility test has no Artifact rule, unlike FindTargets.
        /// </summary>
        public bool WantsExecute() {
            for (int i = 0; i < _match.ActiveHeroes.Count; i++) {
                IHero target = _match.ActiveHeroes[i];

                var allTarget = _stats.TargetType == BattleTargetFilter.All
                                || (target == _owner && _stats.TargetType == BattleTargetFilter.Self)
                                || (target.PlayerIndex == _owner.PlayerIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally)
                                || (target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team)
                                || (target.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);
                bool allRange;
                if (!target.Stats.NoLaneCheck) {
                    allRange = _stats.LaneFilterType == BattleTargetLaneFilter.All
                            || (target.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                            || (target.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);
                }
                else {
                    allRange = true;
                }

                var allowed = (target.CurrentInvisibility == BattleAttackType.None || (target.CurrentInvisibility & _stats.Type) != _stats.Type);
                var range = false;

                if (target.Stats.ShapeType == HeroShapeType.Rectangle) {
                    var c1 = _owner.WorldPosition - target.WorldPosition;

                    var l = Math.Abs(c1.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;

                    var forward = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var r = Math.Abs(c1.ScalarProject(forward)) - target.Stats.HalfWidth;

                    range = l <= _stats.Range && r < _stats.Range;
                }
                else {
                    var squareDist = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    range = squareDist <= rangeSquared;
                }
                var arcSingle = _stats.CosArc == -1f || Vector3D.Dot(_owner.Direction, (target.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                if (allTarget && allRange && allowed && range && arcSingle) return true;

            }
            return false;
        }

        /// <summary>
        /// Rebuilds _targets on each call. Simulate calls it at every hit, so the set follows the
        /// owner's new position.
        /// </summary>
        public List<IHero> FindTargets() {
            _targets.Clear();
            for (int i = 0; i < _match.ActiveHeroes.Count; i++) {
                IHero target = _match.ActiveHeroes[i];

                var allTargetSingle = _stats.TargetType == BattleTargetFilter.All
                                      || (target == _owner && _stats.TargetType == BattleTargetFilter.Self)
                                      || (target.PlayerIndex == _owner.PlayerIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally)
                                      || (target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team)
                                      || (target.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                bool allRangeSingle;
                if (!target.Stats.NoLaneCheck) {
                    allRangeSingle = _stats.LaneFilterType == BattleTargetLaneFilter.All
                                     || (target.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                                     || (target.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);
                }
                else {
                    allRangeSingle = true;
                }

                // A visible hero is struck unless the skill's type is Artifact. An invisible one
                // is struck only when its flags do not cover every bit of the skill's type.
                var allowedSingle = (target.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact)
                                    || (target.CurrentInvisibility != BattleAttackType.None && (target.CurrentInvisibility & _stats.Type) != _stats.Type);
                bool rangeSingle = false;

                if (target.Stats.ShapeType == HeroShapeType.Rectangle) {
                    var c1 = _owner.WorldPosition - target.WorldPosition;

                    var l = Math.Abs(c1.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;

                    var forward = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var r = Math.Abs(c1.ScalarProject(forward)) - target.Stats.HalfWidth;

                    rangeSingle = l <= _stats.Range && r < _stats.Range;
                }
                else {
                    var squareDist = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    rangeSingle = squareDist <= _AttackingrangeSquared;
                }

                var arcSingle = _stats.CosArc == -1f || Vector3D.Dot(_owner.Direction, (target.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;


                if (allTargetSingle && allRangeSingle && allowedSingle && rangeSingle && arcSingle) _targets.Add(target);
            }

            return _targets;
        }


        /// <summary>
        /// The cooldown runs from entry, not from the end of the cycle.
        /// </summary>
        public void Enter() {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0f;

            // Saved from the base Stats; Exit writes these back into the current values.
            _oldImmunity = _owner.Stats.Immunity;
            _oldInvisibility = _owner.Stats.Invisibility;

            // Both current values become Undetectable for the whole jump, including cycles that
            // re-enter.
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentInvisibility = BattleAttackType.Undetectable;
            _useCount++;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;

            // The position moves every frame before any hit, so each strike searches from the
            // updated spot.
            var newPos = (_owner.LanePosition + _chargeSpeed * deltaTime);

            _owner.SetPosition(newPos); 

            // Each hit fires once the cycle reaches its fraction, before the cycle end below
            // restarts the cycle.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime >= _stats.Hits[_nextHitIndex] * _stats.CycleLength) {
                // The index advances before striking, so each entry of Hits fires once per cycle,
                // and at most one entry fires per frame.
                _nextHitIndex++;
                FindTargets();
                for (ushort i = 0; i < _targets.Count; i++) {
                    _targets[i].PreHit(_owner, _index, _stats, 0f);
                    _targets[i].OnHit(_owner, _index, _stats);
                }
            }

            // Because the cooldown started at Enter, chaining needs a Cooldown shorter than the
            // time already spent. A CycleLength of 1 with Cooldown 0.5 can chain, while a Cooldown
            // of 2 sends the owner to its next state.
            if (_currentCycleTime >= _stats.CycleLength) {

                
                // Re-entering restarts the cooldown and resets _currentCycleTime.
                if (CanExecute() && WantsExecute()) {
                    Enter();
                }
                else {
                    _owner.GotoNextState();
                }
            }
        }

        /// <summary>
        /// Puts back the values saved in Enter, ending the Undetectable cover.
        /// </summary>
        public void Exit() {
            _owner.CurrentImmunity = _oldImmunity;
            _owner.CurrentInvisibility = _oldInvisibility;
        }

        /// <summary>
        /// Drops the stats, owner and match references.
        /// </summary>
        public void Destroy() {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
