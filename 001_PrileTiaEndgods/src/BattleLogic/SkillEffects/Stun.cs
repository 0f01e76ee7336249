/*
 * Stuns the target after Stats.Delay and holds it stunned until the effect ends, then moves the
 * target on with GotoNextState. A state-change handler subscribed in Apply notes when the target
 * leaves the stun for anything but death, and the next Simulate call stuns it again. Remove
 * unsubscribes that handler.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
	public class Stun : ISkillEffect
	{
		private IHero                   _target;
		private float                   _timePassed;
		private bool                    _switched;
		private IHero                   _owner;
		private byte                    _attackIndex;
		private ushort                  _effectIndex;
		/// <summary>
		/// Set by the state handler and acted on in Simulate, so the re-stun happens on the next
		/// tick rather than inside the event.
		/// </summary>
		private bool                    _isAppliedStunAgain;
		public SkillEffectStats         Stats       { get; private set; }
		public bool                     WantsRemove { get; set; }
	    public int                      TeamIndex { get; set; }

		public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
		{
			_owner       = owner;
			_attackIndex = attackIndex;
			_effectIndex = effectIndex;

			Stats     = stats;
		    TeamIndex = owner.TeamIndex;
		}

		public void Apply(IHero hero)
		{
			_target				 = hero;
			_target.OnStateChange += OnTargetChangeState;
		}

		public void OnTargetChangeState(HeroStatus herostats)
		{
			if (herostats != HeroStatus.Stun && herostats != HeroStatus.Dead)
				_isAppliedStunAgain = true;
		}

		public void Simulate(float deltaTime)
		{
			_timePassed += deltaTime;
			if (_timePassed >= Stats.Delay && !_switched)
			{
				_switched = true;
				_target.ChangeState(HeroStatus.Stun);

                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex,
                                                     _effectIndex,  _owner.UniqueId);

			    // The clock restarts at the stun, so the stun lasts Delay plus Duration from here:
			    // with Delay 0.5 and Duration 2, the stun starts at 0.5 and ends at 3.0.
			    _timePassed = 0;
			}

			if (_isAppliedStunAgain && _target != null)
			{
				_target.ChangeState(HeroStatus.Stun);
				_isAppliedStunAgain = false;
			}

			if (_timePassed >= Stats.Duration + Stats.Delay)
			{
				WantsRemove = true;
				_target.GotoNextState();
			}
		}

		public void Remove()
		{
		    if (_target != null)
		    {
		        _target.OnStateChange -= OnTargetChangeState;
		    }

			Stats = null;
		}
	}
}
