/*
 * Places a hit zone on an artifact hero's position in a lane. Every tick after its delay, it hits
 * heroes that pass target, lane, visibility and collision tests, and each hero counts toward the
 * hit limit at most once. Init stores the owner and the skill stats chosen by the attack index.
 * Assigning LaneIndex afterwards moves the zone onto a matching artifact; the setter reads the
 * owner, so Init must come first. Simulate advances the timers, raises WantsRemove once the time
 * or hit limit is passed, and calls Detect, which fills the ignore list and hit count that the
 * limit checks.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    public class ArtifactTrap : ITrap
    {
        public TrapInfo Info { get; private set; }

        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }

        /// <summary>
        /// At zero, any tick with a positive deltaTime passes the check in Simulate, so detection
        /// runs on every such tick; a zero deltaTime skips it.
        /// </summary>
        private const float DetectInterval = 0f;
        private readonly List<IHero> _ignoreList = new List<IHero>();

        private float _timePassed;
        private float _timeSinceLastDetect;
        private int _hitCount;
        private int _laneIndex;

        private IHero _owner;
        private HeroSkillStats _skillStats;
        private byte _attackIndex;

        public int LaneIndex
        {
            get { return _laneIndex; }
            set
            {
                _laneIndex = value;

                foreach (IHero activeHero in _owner.Match.ActiveHeroes)
                {
                    // && binds tighter than ||. With offset 0 the owner's own artifacts qualify,
                    // and with offset 1 the other players' artifacts do. Any other offset matches
                    // none and leaves WorldPosition unchanged. If several artifacts match, the
                    // last one in ActiveHeroes wins.
                    if(Info.SpawnOffsetFromOwner==0f && activeHero.PlayerIndex==_owner.PlayerIndex ||
                       Info.SpawnOffsetFromOwner==1f && activeHero.PlayerIndex!=_owner.PlayerIndex)
                    if (activeHero.LaneIndex==_laneIndex && activeHero is Artifact)
                    {
                        WorldPosition = activeHero.WorldPosition;
                    }
                }
            }

        }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        public ArtifactTrap(TrapInfo info)
        {
            Info = info;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _skillStats = owner.Stats.Skills[attackIndex];
            _attackIndex = attackIndex;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            _timeSinceLastDetect += deltaTime;

            if (_timePassed < Info.Delay)
                return;

            // Flagging does not stop this tick's detection. Example: Delay 1 and Duration 2 flag
            // the trap once timePassed exceeds 3, and TargetCount 3 flags it only after a fourth
            // hero has been counted.
            if (Info.IsTimeBased && _timePassed > Info.Duration + Info.Delay ||
               Info.IsCountBased && _hitCount > Info.TargetCount)
                WantsRemove = true;

            if (_timeSinceLastDetect > DetectInterval)
            {
                _timeSinceLastDetect = 0;
                Detect();
            }
        }

        public void Remove()
        {
        }

        private void Detect()
        {
            var activeHeroes = _owner.Match.ActiveHeroes;
            for (int j = 0; j < activeHeroes.Count; j++)
            {
                IHero hero = activeHeroes[j];

                // Ally compares PlayerIndex and so includes the owner, while Enemy compares
                // TeamIndex. Filter values not listed here make every hero fail.
                bool teamMatch = _skillStats.TargetType == BattleTargetFilter.All ||
                                 _skillStats.TargetType == BattleTargetFilter.Self && hero == _owner ||
                                 _skillStats.TargetType == BattleTargetFilter.Ally && hero.PlayerIndex == _owner.PlayerIndex ||
                                 _skillStats.TargetType == BattleTargetFilter.Enemy && hero.TeamIndex != _owner.TeamIndex;

                bool laneTypeMatch = _skillStats.LaneFilterType == BattleTargetLaneFilter.None ||
                                     (_skillStats.LaneFilterType == BattleTargetLaneFilter.Same && hero.LaneIndex == _laneIndex) ||
                                     (_skillStats.LaneFilterType == BattleTargetLaneFilter.Different && hero.LaneIndex != _laneIndex);

                // A hero stays targetable unless its invisibility flags contain every bit of the
                // skill's attack type.
                bool invisibilityCheck = hero.CurrentInvisibility == BattleAttackType.None || !((hero.CurrentInvisibility & _skillStats.Type) == _skillStats.Type);

                // Squared radii are added, not the summed radius squared. A trap radius of 3 and a
                // hero radius of 4 reach a centre distance of 5, not 7.
                bool rangeCheck = (hero.WorldPosition - WorldPosition).LengthSquare - Info.CollisionRadius * Info.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <= 0.00001f;
                if (rangeCheck && teamMatch && laneTypeMatch && invisibilityCheck && !_ignoreList.Contains(hero))
                {
                    // PreHit runs whenever the tests pass. The hero joins the ignore list and
                    // counts as a hit only when OnHit returns true, so a refused hit is tried
                    // again next tick.
                    hero.PreHit(_owner, _attackIndex, _skillStats);
                    if (!_ignoreList.Contains(hero) && hero.OnHit(_owner, _attackIndex, _skillStats))
                    {
                        _ignoreList.Add(hero);
                        _hitCount++;
                    }
                }
            }
        }
    }
}
