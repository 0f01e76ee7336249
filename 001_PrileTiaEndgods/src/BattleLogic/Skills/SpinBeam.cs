/*
 * Turns the owner in place for one cycle, sweeping a beam that hits every eligible hero it
 * crosses. Each frame, Simulate rotates the owner's direction, marks the owner dirty and draws a
 * debug line. It then calls PreHit and OnHit on each active hero that passes CanAttack and
 * IsIntersecting. The test runs every frame, so a hero can be hit on several frames in a row while
 * the beam passes over it. At cycle end it leaves the state without rotating or hitting in that
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Util;
using Vector3 = UnityEngine.Vector3;

namespace PrileTia.Endgods.BattleLogic.Skills {
    public class SpinBeam : ISkill {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;

        private float _cooldownStartTime;
        private float _currentCycleTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _stats = stats;
            _owner = owner;
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute() {
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 &&  _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute() {
            return true;
        }

        public List<IHero> FindTargets() {
            return null;
        }

        /// <summary>
        /// Uses the same filters as RedBoy2Range and TimeBomb, with these differences: Ally tests
        /// only PlayerIndex, so the owner matches too. Invisibility has no Artifact or Unblockable
        /// case, and dead heroes are excluded.
        /// </summary>
        private bool CanAttack(IHero other) {
            var rangeSquared = _stats.Range * _stats.Range;
            
            var sameTeamNotMe = _stats.TargetType == BattleTargetFilter.Any ||
                                (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                (other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally) ||
                                (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId &&
                                 _stats.TargetType == BattleTargetFilter.Team) ||
                                (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            var correctLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                              (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                              (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);
            var correctStealth = other.CurrentInvisibility == 0 || (other.CurrentInvisibility != 0 &&
                                                                    ((other.CurrentInvisibility & _stats.Type) !=
                                                                     _stats.Type));
            var correctShape = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var diff = _owner.WorldPosition - other.WorldPosition;
                // For rectangle heroes, the reach along the hero's facing minus CollisionRadius
                // and the reach across it minus HalfWidth must each be within Range.
                var dist = System.Math.Abs(diff.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var perp = Vector3D.CrossProduct(other.Direction, new Vector3D(0f, 1f, 0f)).Unit();
                var widthDist = System.Math.Abs(diff.ScalarProject(perp)) - other.Stats.HalfWidth;
                correctShape = dist <= _stats.Range && widthDist < _stats.Range;
            }
            else {
                // For round heroes, the squared centre distance minus both squared radii must not
                // exceed Range squared.
                var distSquared = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                                  (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) -
                                  (other.Stats.CollisionRadius * other.Stats.CollisionRadius);
                correctShape = distSquared <= rangeSquared;
            }

            // Compares the dot product with CosArc times the offset length, which gives the same
            // result as testing the normalised offset without dividing; CosArc -1 turns the test
            // off.
            var correctDirection = _stats.CosArc == -1 ||
                                   Vector3D.Dot(_owner.Direction, other.WorldPosition - _owner.WorldPosition) >=
                                   _stats.CosArc * System.Math.Sqrt((other.WorldPosition - _owner.WorldPosition).LengthSquare);

            return sameTeamNotMe && correctLane && correctStealth && correctShape && correctDirection && other.CurrentState != HeroStatus.Dead;
        }

        public void Enter() {
            _currentCycleTime = 0;
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
        }

        /// <summary>
        /// Converts to Unity's Vector3, which is used here only for the debug line.
        /// </summary>
        public static Vector3 FromVector3D(Vector3D vec) {
            return new Vector3(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Takes the part of the offset perpendicular to the owner's facing, ignores height, and
        /// checks it is shorter than the hero's radius plus 2. Radius 1 gives a width of 3, so a
        /// hero 2.5 off the beam line intersects.
        /// </summary>
        protected bool IsIntersecting(IHero other) {
            var targetDir = other.WorldPosition - _owner.WorldPosition;
            var projected = targetDir.Project(_owner.Direction);

            var width = other.Stats.CollisionRadius + 2f;
            var overlapDirection = projected - targetDir;
            overlapDirection.Y = 0;
            var isIntersecting = overlapDirection.LengthSquare < width * width;
            return isIntersecting;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _stats.CycleLength) {
                _owner.GotoNextState();
            }
            else {
                // ChargeSpeed times deltaTime sets the turn per frame, so the sweep rate does not
                // depend on frame rate.
                _owner.Direction = Utilities.RotateVectorXZ(_owner.Direction, _stats.ChargeSpeed * deltaTime);
                _owner.IsDirty = true;
                var position = FromVector3D(_owner.WorldPosition);
                // Draws a 1000-unit line along the new facing for deltaTime seconds, visible in
                // the Unity editor's Scene view; it has no effect on play.
                Debug.DrawLine(position, position + FromVector3D(_owner.Direction) * 1000, Color.white, deltaTime);
                var all = _owner.Match.ActiveHeroes;
                for (var i = 0; i < all.Count; i++)
                {
                    if(CanAttack(all[i]) && IsIntersecting(all[i]))
                    {
                        all[i].PreHit(_owner, _index, _stats, 0);
                        all[i].OnHit(_owner, _index, _stats);
                    }
                }
            }
        }

        public void Exit() {
        }

        public void Destroy() {
        }
    }
}
