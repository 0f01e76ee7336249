/*
 * Spawn state for a hero whose lane and damage intake depend on its player's artifacts. Setup
 * gives each friendly artifact Unblockable immunity and forwards every hit on it to the owner,
 * places the owner on the lane whose index equals the number of artifacts, and subscribes to the
 * owner's state changes. When the owner dies, artifact immunities are restored and the forwarding
 * is removed. Simulate advances after SpawnDuration of accumulated ticks.
 */
#region Import
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{
    public class DragonKingSpawn : IState
    {
        private IHero _owner;
        private float _timePassed;
        private float _lanePos;
        private Vector3D _worldPos;
        readonly List<IHero> _artifacts = new List<IHero>();

        public void Setup(IHero owner)
        {
            _owner = owner;
            var heros = owner.Match.ActiveHeroes;
            for (var i = 0; i < heros.Count; i++)
            {
                var hero = heros[i];
                if (hero.PlayerIndex == owner.PlayerIndex && hero is Artifact)
                {
                    _artifacts.Add(hero);
                    hero.CurrentImmunity = BattleAttackType.Unblockable;
                    hero.OnHitEvent = hero.OnHitEvent + ArtifactOnHitEvent;
                }
            }
            // With three artifacts the lane index is 3, and the opposing player's path on that
            // lane supplies the position.
            var path = owner.Match.Map.Paths.FirstOrDefault(p => p.LaneIndex == _artifacts.Count && p.PlayerIndex == 1 - owner.PlayerIndex);
            _owner.SetPosition(_lanePos, _artifacts.Count, true);
            // The end of the opposing path (percentage 1) is converted to a reversed percentage on
            // the owner's path.
            _owner.SetPosition(owner.CurrentPath.GetPercentageWithPositionReversed(path.GetPositionByPercentage(1), 0.01f));
            _owner.OnStateChange = _owner.OnStateChange + OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                for (var i = 0; i < _artifacts.Count; i++)
                {
                    _artifacts[i].CurrentImmunity = _artifacts[i].Stats.Immunity;
                    _artifacts[i].OnHitEvent = _artifacts[i].OnHitEvent - ArtifactOnHitEvent;
                }
            }
        }

        private void ArtifactOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats stats)
        {
            // Damage is the skill's Damage times the attacker's multiplier, truncated to int: 10
            // times 1.5 gives 15.
            _owner.OnHit(attacker, (int)(stats.Damage * attacker.DamageMultiplier));
        }

        public void Enter()
        {

        }

        public void Exit()
        {

        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
