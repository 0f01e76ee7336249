/*
 * Drags the target along its lane toward a point in front of the owner over Stats.Duration,
 * stunning it while it moves. Setup fixes the end point on the owner's path. Apply converts that
 * point to the target's path and works out a constant speed. Simulate then moves the target each
 * tick until the time is up.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Pull : ISkillEffect
    {
        private IHero _target;
        private float _timePassed;
        private float _startLanePos;
        private float _endLanePos;

        private IHero   _owner;
        private byte    _attackIndex;
        private ushort  _effectIndex;
        public SkillEffectStats Stats { get; private set; }
        private float _speed;

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            Stats      = stats;
            _owner      = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            TeamIndex  = owner.TeamIndex;

            // Damage is read as thousandths of lane position on the owner's path: an owner at 0.40
            // with Damage 100 gives 0.50.
            _endLanePos = owner.LanePosition + stats.Damage / 1000f;
        }

        public void Apply(IHero hero)
        {
            _target      = hero;
            _timePassed = 0;

            var worldPos = _owner.CurrentPath.GetPositionByPercentage(_endLanePos);
            // Overwrites the owner-path value from Setup, so Apply depends on Setup having run
            // before it.
            _endLanePos = _target.CurrentPath.GetPercentageWithPosition(worldPos);

            _target.ChangeState(HeroStatus.Stun);
            // Constant lane speed that covers the gap in Duration: moving from 0.70 to 0.50 over 2
            // seconds gives -0.1 per second.
            _speed = (_endLanePos - _target.LanePosition) / Stats.Duration;

            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId, _attackIndex,
                                                 _effectIndex,  _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            // Delay is not used here. The pull starts at Apply. At its end the target leaves the
            // stun it was put in, unless something else has changed its state since.
            if (_timePassed > Stats.Duration)
            {
                WantsRemove = true;
                if (_target.CurrentState == HeroStatus.Stun)
                    _target.GotoNextState();
                return;
            }

            // Heroes carrying the TrollStun flag stay in place, but the pull's timer still runs.
            if (_target != null  && (_target.AppliedSkillEffectTypes & BattleSkillEffectType.TrollStun) == 0)
            {
                _target.SetPosition(_target.LanePosition + _speed * deltaTime);
                _target.IsDirty = true;
            }
        }

        public void Remove()
        {
            Stats   = null;
            _target = null;
        }
    }
}
