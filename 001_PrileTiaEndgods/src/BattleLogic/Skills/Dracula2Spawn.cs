/*
 * Periodic skill that spawns a hero by SpawnId in every map lane except the owner's lane, once at
 * each hit point of its cycle. Use is gated by a cooldown and an optional use limit. Enter stamps
 * the cooldown and counts the use, then Simulate drives the cycle.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.DataModels;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain.Script;
using PrileTia.Endgods.Util;
using UnityEngine;

namespace PrileTia.Endgods.BattleLogic.Skills
{
        internal class Dracula2Spawn : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private float _cooldownStartTime;

        private int _useCount;
        private int _nextHitIndex;

        /// <summary>
        /// The lane is captured once at Setup, so SpawnObject skips that lane even if the owner's
        /// lane changes later.
        /// </summary>
        private int _laneIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _laneIndex = owner.LaneIndex;
            // Starting at float.MinValue makes the cooldown check pass on the first try.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown &&
                   (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public bool WantsExecute()
        {
            return true;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();

            _currentCycleTime = 0f;
            _nextHitIndex = 0;
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }

            // This check is not in an else, so a hit point can still fire on the tick the cycle
            // ends.
            if (_nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                SpawnObject();
            }
        }

        private void SpawnObject()
        {
            for (int i = 0; i < _match.Map.LaneCount; i++)
            {
                // Only the lane captured at Setup is skipped; every other lane index from 0 to
                // LaneCount - 1 gets one spawn.
                if (i == _laneIndex)
                    continue;
                _match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, i);
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
