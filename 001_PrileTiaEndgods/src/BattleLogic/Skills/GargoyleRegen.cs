/*
 * Gargoyle skill that spawns a wall hero along its owner's lane, applies its effects to heroes
 * lying ahead of the owner and behind the wall's facing, and then keeps damaging that wall until
 * it dies. WantsExecute runs FindTargets and asks only whether any hero passes the team, lane,
 * visibility, facing and range checks. Enter spawns the wall, subscribes to its state changes,
 * applies the effects and makes the owner undetectable and effect-invisible. Simulate hits the
 * wall each cycle; when the wall reports Dead, OnWallStateChanged restores the owner's immunities
 * from its base stats and moves the owner to its next state.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class GargoyleRegen : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _currentCycle;
        private int _useCount;
        /// <summary>
        /// Refilled on every FindTargets call; WantsExecute only reads its count.
        /// </summary>
        private List<IHero> _targets = new List<IHero>();
        /// <summary>
        /// The wall spawned by the latest Enter; it is null before that and after the wall dies,
        /// which stops Simulate from hitting it.
        /// </summary>
        private IHero _wall;
        private float _rangeSquared;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = stats.Range * stats.Range;
        }

        public bool CanExecute()
        {
            return _owner.CurrentState != HeroStatus.Dead && _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            FindTargets();
            
            return _targets.Count > 0;
        }

        public List<IHero> FindTargets()
        {
            _targets.Clear();
            
            for (var i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                var other = _owner.Match.ActiveHeroes[i];
                var teamFilter = _stats.TargetType == BattleTargetFilter.All ||
                                 (_stats.TargetType == BattleTargetFilter.Self && other == _owner) ||
                                 (_stats.TargetType == BattleTargetFilter.Ally && other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId) ||
                                 (_stats.TargetType == BattleTargetFilter.Team && other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId) ||
                                 (_stats.TargetType == BattleTargetFilter.Enemy && other.TeamIndex != _owner.TeamIndex);
                var laneFilter = other.Stats.NoLaneCheck ? true : _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                 (_stats.LaneFilterType == BattleTargetLaneFilter.Same && other.LaneIndex == _owner.LaneIndex) ||
                                 (_stats.LaneFilterType == BattleTargetLaneFilter.Different &&
                                  other.LaneIndex != _owner.LaneIndex);
                // Because && binds tighter than ||, a visible hero is excluded only for Artifact
                // attacks, and a hidden hero is kept unless its invisibility contains every flag
                // of the attack type.
                var invisibleFilter = other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact ||
                                      other.CurrentInvisibility != 0 &&
                                      !((other.CurrentInvisibility & _stats.Type) ==
                                        _stats.Type);

                if (!teamFilter || !laneFilter || !invisibleFilter || other.WantsRemove)
                    continue;

                // A CosArc of -1 disables the facing check. The dot product uses the normalised
                // offset, so the test is a pure angle.
                var angleCheck = _stats.CosArc == -1f ||
                                 Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >=
                                 _stats.CosArc;

                var rangeCheck = false;
                
                // Rectangles test two separate axis distances against the plain Range, not a
                // squared one. Example: HalfWidth 2, CollisionRadius 1, owner 3 ahead along the
                // target's facing and 1 to the side, Range 2: front 3 - 1 = 2 <= 2 and side 1 - 2
                // = -1 < 2, so it is in range.
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var D = (_owner.WorldPosition - other.WorldPosition);
                    var distanceFront = Math.Abs(D.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    var sideDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    var distanceWidth = Math.Abs(D.ScalarProject(sideDirection)) - other.Stats.HalfWidth;

                    rangeCheck = distanceFront <= _stats.Range && distanceWidth < _stats.Range;
                }
                else
                {
                    // Squared centre distance minus both squared collision radii, compared with
                    // the Range squared that Setup precomputes.
                    var s = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    rangeCheck = s <= _rangeSquared;
                }

                if (!angleCheck || !rangeCheck)
                    continue;

                _targets.Add(other);
            }
            
            return _targets;
        }

        public void Enter()
        {
            _currentCycle = 0;
            _useCount++;
            
            var wall = _owner.Match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, _owner.LaneIndex);
            _wall = wall;
            // ChargeSpeed is used here as the wall's offset along the lane from the owner's
            // LanePosition.
            wall.SetPosition(_owner.LanePosition + _stats.ChargeSpeed);
            
            // The wall's Dead state ends the skill through this handler; Simulate never calls
            // GotoNextState itself.
            wall.OnStateChange += OnWallStateChanged;
            
            // This pass uses only the team and lane filters plus facing, with no range or
            // invisibility check, so every qualifying hero on the right sides gets every effect.
            for (var i = 0; i < wall.Match.ActiveHeroes.Count; i++)
            {
                var other = wall.Match.ActiveHeroes[i];
                var teamFilter = _stats.TargetType == BattleTargetFilter.All ||
                                 (_stats.TargetType == BattleTargetFilter.Self && other == _owner) ||
                                 (_stats.TargetType == BattleTargetFilter.Ally && other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId) ||
                                 (_stats.TargetType == BattleTargetFilter.Team && other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId) ||
                                 (_stats.TargetType == BattleTargetFilter.Enemy && other.TeamIndex != _owner.TeamIndex);
                var laneFilter = other.Stats.NoLaneCheck ? true : _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                 (_stats.LaneFilterType == BattleTargetLaneFilter.Same && other.LaneIndex == _owner.LaneIndex) ||
                                 (_stats.LaneFilterType == BattleTargetLaneFilter.Different &&
                                  other.LaneIndex != _owner.LaneIndex);
                
                if (!teamFilter || !laneFilter || other.WantsRemove)
                    continue;

                // A negative dot product means the hero lies behind the wall's facing direction,
                // and the positive one below means it lies ahead of the owner; both must hold.
                var wallFacingDir = wall.Direction;
                var wallOtherDir = other.WorldPosition - wall.WorldPosition;
                var wallFacingOther = Vector3D.Dot(wallFacingDir, wallOtherDir.Unit()) < 0f;

                var ownerFacingDir = _owner.Direction;
                var ownerOtherDir = other.WorldPosition - _owner.WorldPosition;
                var ownerFacingOther = Vector3D.Dot(ownerFacingDir, ownerOtherDir.Unit()) > 0f;

                var canAttack = wallFacingOther && ownerFacingOther;
                if (canAttack)
                {
                    for (ushort effect = 0; effect < _stats.Effects.Count; effect++)
                    {
                        other.ApplySkillEffect(_owner, _index, effect, _stats.Effects[effect]);
                    }
                }
            }

            // Held until the wall dies; OnWallStateChanged restores both values from the owner's
            // stats.
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
        }

        private void OnWallStateChanged(HeroStatus state)
        {
            if (state == HeroStatus.Dead)
            {
                _wall = null;
                _owner.CurrentImmunity = _owner.Stats.Immunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                _owner.GotoNextState();
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycle += deltaTime;
            // The counter resets to 0 rather than subtracting, so any overshoot is dropped: with
            // CycleLength 1 and steps of 0.4 it hits at 1.2 and starts again from 0.
            if (_currentCycle >= _stats.CycleLength && _wall != null)
            {
                _currentCycle = 0;
                _wall.OnHit(_owner, _stats.Damage);
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }
    }
}
