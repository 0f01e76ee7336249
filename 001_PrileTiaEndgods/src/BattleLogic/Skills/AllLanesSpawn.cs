/*
 * Skill that, at set moments in its cycle, spawns the same object once in every lane of the map
 * for the owner's player. CanExecute limits use by cooldown and an optional use cap. Enter starts
 * the cooldown and counts a use. Simulate advances the cycle, calls SpawnObjects at each hit
 * moment, and hands control back to the owner's state machine when the cycle ends.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Projectiles;
using PrileTia.Endgods.BattleLogic.Traps;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using UnityEngine;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class AllLanesSpawn : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;
        private float _rangeSquared;
        private int _nextHitIndex;
        private int _spawnId;

        private int _playerIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _spawnId = stats.SpawnId;

            // float.MinValue makes the first cooldown check pass at battle start.
            _cooldownStartTime = float.MinValue;
            _rangeSquared = stats.Range * stats.Range;

            _playerIndex = _owner.PlayerIndex;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 means no cap. With MaxUses 2, CanExecute fails after the second
            // Enter.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown &&
                   (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public bool WantsExecute()
        {
            return true;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Either way the owner moves to its next state. There is no early return, so a pending
            // hit can still spawn in the frame the cycle ends.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    _owner.GotoNextState();
                }
                else
                {
                    _owner.GotoNextState();
                }
            }

            // Hits holds fractions of the cycle. With CycleLength 2 and Hits [0.25, 0.75], spawns
            // fire once the cycle time passes 0.5 and then 1.5. At most one hit fires per frame.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                //Spawn
                SpawnObjects();
            }
        }

        public void SpawnObjects()
        {
            // Lanes are indexed from 0 to LaneCount minus 1, and each lane gets one spawn per hit.
            for (int i = 0; i < _match.Map.LaneCount; i++)
            {
                switch (_stats.SpawnType)
                {
                    case BattleSpawnType.Hero:
                        _match.SpawnHeroById(_playerIndex, _spawnId, i);
                        break;
                    default:
                        var obj = _match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, i);
                        // A null result returns from the whole method, so later lanes get nothing
                        // for this hit.
                        if (obj == null) return;

                        // Projectiles and traps are given their lane after they are created;
                        // heroes get it through SpawnHeroById.
                        if (_stats.SpawnType == BattleSpawnType.Projectile)
                        {
                            var projectile = (IProjectile) obj;
                            projectile.LaneIndex = i;
                        }

                        if (_stats.SpawnType == BattleSpawnType.Trap)
                        {
                            var trap = (ITrap) obj;
                            trap.LaneIndex = i;
                        }
                        break;
                }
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
