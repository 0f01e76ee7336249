/*
 * Drops bombs one after another once the owner reaches its lane end, spawning the next only after
 * the previous one dies. Enter spawns the first bomb, and the bomb's death event spawns each later
 * one. When MaxUses bombs have been spawned, the owner moves on. Simulate does nothing; the event
 * drives all progress.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class MomoTengu2BombDrop : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private int _useCount;
        private IHero _bomb;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
        }

        public bool CanExecute()
        {
            // Only allowed at lane position 0.99999 or beyond.
            return _owner.LanePosition >= 0.99999f && _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public void Enter()
        {
            SpawnBomb();
        }

        public void Simulate(float deltaTime)
        {
        }

        private void SpawnBomb()
        {
            // Guards against spawning past MaxUses when the last bomb's death event arrives.
            if (_useCount == _stats.MaxUses) return;
            _bomb = (IHero)_owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId);
            // Subscribed per bomb and removed on its death, so only the living bomb's events reach
            // this skill.
            _bomb.OnStateChange += OnStateChange;
            _useCount++;
            if (_useCount == _stats.MaxUses)
            {
                _owner.GotoNextState();
            }
        }

        private void OnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                _bomb.OnStateChange -= OnStateChange;
                SpawnBomb();
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Unsubscribes from the last bomb so it no longer calls back into this skill.
            if (_bomb != null && _bomb.OnStateChange != null)
            {
                _bomb.OnStateChange -= OnStateChange;
            }
        }
    }
}
