/*
 * A one-time delayed blast: after CycleLength seconds in the state, Simulate hits every active
 * hero that IsValidTarget accepts and then leaves the state. CanExecute has no cooldown, and
 * WantsExecute stays true only until Exit has run once.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills {
    internal class TimeBomb : ISkill {
        private HeroSkillStats _stats;
        /// <summary>
        /// Set by Exit; nothing clears it, so after the first exit the skill never wants to run
        /// again.
        /// </summary>
        private bool _used;
        private float _timePassed;
        private IHero _owner;
        private float _rangeSquared;
        private byte _index;

        public bool CanExecute() {
            return true;
        }

        public void Destroy() {
        }

        public void Enter() {
            _timePassed = 0;
        }

        public void Exit() {
            _used = true;
        }

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _stats = stats;
            _owner = owner;
            _index = index;
            _rangeSquared = stats.Range * stats.Range;
        }

        public void Simulate(float deltaTime) {
            _timePassed += deltaTime;

            // Damage lands once per cast, on the frame the timer reaches CycleLength, and control
            // then passes to the next state.
            if (_timePassed >= _stats.CycleLength) {
                var heroes = _owner.Match.ActiveHeroes;
                foreach (var hero in heroes) {
                    if (IsValidTarget(hero)) {
                        hero.PreHit(_owner, _index, _stats, 0f);
                        hero.OnHit(_owner, _index, _stats);
                    }
                }

                _owner.GotoNextState();
            }
        }

        private bool IsValidTarget(IHero other) {
            var sameTeamNotMe = _stats.TargetType == BattleTargetFilter.Any ||
                                (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                (other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId &&
                                 _stats.TargetType == BattleTargetFilter.Ally) ||
                                (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId &&
                                 _stats.TargetType == BattleTargetFilter.Team) ||
                                (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            var correctLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                              (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                              (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);
            // A visible hero is valid unless the attack type is Artifact; an invisible one is
            // valid unless its invisibility bits contain every bit of the attack type. There is no
            // Unblockable bypass here.
            var correctStealth = (other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact) ||
                                 (other.CurrentInvisibility != 0 && ((other.CurrentInvisibility & _stats.Type) !=
                                                                     _stats.Type));

            // The cheap checks run first, and heroes flagged WantsRemove are skipped before any
            // vector math.
            if (!sameTeamNotMe || !correctLane || !correctStealth || other.WantsRemove) return false;

            // CosArc -1 turns off the facing check; otherwise the cosine of the angle between the
            // facing and the normalised offset must be at least CosArc.
            var correctDirection = _stats.CosArc == -1 ||
                                   Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >=
                                   _stats.CosArc;

            var inRange = false;
            // Range is a circle test for every shape: centres 4 apart with radii 1 and 1 give 16 -
            // 1 - 1 = 14, inside Range 4 (16).
            var distSquared = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                              (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) -
                              (other.Stats.CollisionRadius * other.Stats.CollisionRadius);
            inRange = distSquared <= _rangeSquared;

            return correctDirection && inRange;
        }

        public bool WantsExecute() {
            return !_used;
        }
    }
}
