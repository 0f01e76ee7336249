/*
 * Hands a hero over to the caster for a time. Apply saves the target's player and team index.
 * After Stats.Delay, Simulate gives the target the owner's indexes, moves it onto the owner's path
 * for its lane at the same world position, and raises the change and applied events. The effect
 * ends after Delay plus Duration, or when the owner dies through the state handler subscribed in
 * Setup. Remove then puts the saved indexes back, places the target on its own path again and
 * unsubscribes.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Possess : ISkillEffect
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private IHero _target;
        private IHero _owner;
        /// <summary>
        /// Player and team index taken at Apply; Remove writes these back whether or not the switch
        /// ever happened.
        /// </summary>
        private int   _oldPlayerIndex;
        private int   _oldTeamIndex;
        private float _timePassed;
        private bool  _switched;
        private byte    _attackIndex;
        private ushort  _effectIndex;
        public SkillEffectStats Stats       { get; private set; }
        public bool           WantsRemove { get; set; }
        public int            TeamIndex   { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner      = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            Stats     = stats;
            TeamIndex = owner.TeamIndex;

            // Subscribed here and removed in Remove, so Remove must run once for each Setup to
            // release the owner's event.
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                WantsRemove = true;
            }
        }

        public void Apply(IHero hero)
        {
            _target                   = hero;
            _oldPlayerIndex = hero.PlayerIndex;
            _oldTeamIndex   = hero.TeamIndex;

            _timePassed = 0;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed >= Stats.Delay && _switched == false)
            {
                _switched = true;
                // Raised before the assignment so that the old index can still be read as the from
                // value.
                _target.Match.RaisePlayerIndexChangedEvent(_target, _target.PlayerIndex, _owner.PlayerIndex);
                _target.PlayerIndex = _owner.PlayerIndex;
                _target.TeamIndex   = _owner.TeamIndex;

                var paths = _owner.Match.Map.Paths;
                foreach (var path in paths)
                {
                    // Picks the path that matches the target's lane and the owner's player. The
                    // first match wins, and if none matches the target keeps its position.
                    if (path.LaneIndex == _target.LaneIndex && path.PlayerIndex == _owner.PlayerIndex)
                    {
                        // Converting through world position keeps the hero where it stands while
                        // its lane position is rebased on the new path.
                        var percentage = path.GetPercentageWithPosition(_target.WorldPosition);
                        _target.SetPosition(percentage, _target.LaneIndex);
                        break;
                    }
                }

                _target.RaisePlayerIndexChanged();

                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId, _attackIndex,
                                                     _effectIndex, _owner.UniqueId);
            }

            if (_timePassed >= Stats.Duration + Stats.Delay)
            {
                WantsRemove = true;
            }
        }

        public void Remove()
        {
            _owner.OnStateChange -= OwnerOnStateChange;

            _target.Match.RaisePlayerIndexChangedEvent(_target, _target.PlayerIndex, _oldPlayerIndex);
            _target.PlayerIndex = _oldPlayerIndex;
            _target.TeamIndex   = _oldTeamIndex;

            var paths = _owner.Match.Map.Paths;
            foreach (var path in paths)
            {
                if (path.LaneIndex == _target.LaneIndex && path.PlayerIndex == _target.PlayerIndex)
                {
                    var percentage = path.GetPercentageWithPosition(_target.WorldPosition);
                    _target.SetPosition(percentage, _target.LaneIndex);
                    break;
                }
            }

            _target.RaisePlayerIndexChanged();
        }
    }
}
