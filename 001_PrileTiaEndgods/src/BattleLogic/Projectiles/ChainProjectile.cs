/*
 * Carries a projectile from hero to hero in a chain. Init either copies a target list from the
 * caller or builds one by scanning the active heroes. It then pops the first target and sends it a
 * PreHit with an estimated arrival time. Each Simulate step homes in on the current target's live
 * position. On contact it calls OnHit and pops the next target, and it flags removal once the
 * queue is empty.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;
using System;
using System.Collections.Generic;

namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    class ChainProjectile : IProjectile
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;

        /// <summary>
        /// Remaining chain targets in hit order. The current target is held in _target and has
        /// already been removed from this list.
        /// </summary>
        public List<IHero> Targets;

        private IHero _target;
        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public float LanePosition { get; private set; }
        public bool WantsRemove { get; private set; }
        public bool IsOnLane { get; private set; }
        public Vector3D WorldPos { get; set; }

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public ChainProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.PlayerIndex;
            _owner = owner;
            _index = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            WorldPos = worldPos;

            // Find targets based on the skill data.
            float maxSqrDist = Stats.MaxTravelDist * Stats.MaxTravelDist;
            // Origin of the range test. It moves to each accepted hero, so every link is measured
            // from the previous one. Heroes are taken in ActiveHeroes order, not nearest first.
            Vector3D toFrom = owner.WorldPosition;
            if (targets == null || targets.Count == 0)
            {
                Targets = new List<IHero>();
                for (int i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    var hero = _match.ActiveHeroes[i];

                    var targetAll = _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Default;
                    var targetSelf = hero == owner && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Self;
                    var targetAlly = hero.PlayerIndex == owner.PlayerIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Ally;
                    var targetTeam = hero.TeamIndex == owner.TeamIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Team;
                    var targetEnemy = hero.TeamIndex != owner.TeamIndex && _skillStats.TargetType == Domain.Enum.BattleTargetFilter.Enemy;

                    var laneAny = _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Default;
                    var laneSame = hero.LaneIndex == owner.LaneIndex && _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Same;
                    var laneDifferent = hero.LaneIndex != owner.LaneIndex && _skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Different;

                    // Any overlap between the invisibility flags and the skill Type hides the hero
                    // here, whereas the other projectiles need every bit of Type covered.
                    var isVisible = hero.CurrentInvisibility == BattleInvisibilityType.None || (hero.CurrentInvisibility & _skillStats.Type) == 0;

                    bool conditionTypeMet = targetAll || targetSelf || targetAlly || targetTeam || targetEnemy;
                    bool conditionLaneMet = laneAny || laneSame || laneDifferent;

                    // Invisibility condition must NOT be met!

                    bool targetRadiusCheck = false;
                    // Rectangle heroes: the offset is projected onto the hero's facing and onto
                    // the horizontal normal made by crossing that facing with up. CollisionRadius
                    // is subtracted from the first gap and HalfWidth from the second, and both
                    // gaps are checked against the skill Range.
                    if(hero.Stats.ShapeType == HeroShapeType.Rectangle)
                    {
                        Vector3D fromPos = toFrom - hero.WorldPosition;
                        float straightTarget = Math.Abs(fromPos.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;
                        Vector3D normal = Vector3D.CrossProduct(hero.Direction, new Vector3D(0, 1, 0)).Unit();
                        float sideTarget = Math.Abs(fromPos.ScalarProject(normal)) - hero.Stats.HalfWidth;

                        targetRadiusCheck = straightTarget <= _skillStats.Range && sideTarget < _skillStats.Range;
                    }
                    else
                    {
                        // Circle heroes: the squared distance minus both squared radii is compared
                        // with MaxTravelDist squared. Example: a distance of 10 with radii 1 and 2
                        // gives 100 - 5 = 95, which is within MaxTravelDist 10 (100).
                        var sqrDist = (hero.WorldPosition - toFrom).LengthSquare -
                                  (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius +
                                   hero.Stats.CollisionRadius * hero.Stats.CollisionRadius);

                        targetRadiusCheck = sqrDist <= maxSqrDist;
                    }

                    if ( conditionTypeMet && conditionLaneMet && isVisible && targetRadiusCheck)
                    {
                        Targets.Add(hero);
                        toFrom = hero.WorldPosition;

                        // MaxHits 0 leaves the chain unbounded. Otherwise the scan stops once the
                        // list holds MaxHits heroes.
                        if (Stats.MaxHits > 0 && Targets.Count == Stats.MaxHits)
                        {
                            break;
                        }
                    }
                }

                // An empty but non-null list from the caller receives the built chain, while a
                // null one gets nothing back.
                if (targets != null)
                    targets.AddRange(Targets);
            }
            else
            {
                Targets = new List<IHero>(targets);
            }

            // Calculate travel duration.
            if (Targets.Count > 0)
            {
                _target = Targets[0];
                // The arrival estimate uses world speed directly: 30 units away at Speed 15 gives
                // 2 seconds. With no targets, _target stays null.
                _target.PreHit(_owner, _index, _skillStats, (_target.WorldPosition - WorldPos).Length / Stats.Speed);
                Targets.RemoveAt(0);
            }
        }

        public void Simulate(float deltaTime)
        {
            // Caching the position lets the projectile keep heading for the last known spot when
            // _target is null.
            if (_target != null)
                _targetLastPost = _target.WorldPosition;

            Vector3D diff = _targetLastPost - WorldPos;
            float length = diff.Length;
            float velocityModifierOverDeltaTime = Stats.Speed * deltaTime;
            // The step is capped at the remaining distance, so the projectile never overshoots.
            // Speed 20 with deltaTime 0.1 allows 2 units, but a gap of 1.5 moves only 1.5.
            WorldPos += diff.Unit() * Math.Min(velocityModifierOverDeltaTime, length);

            // length was measured before the move, so contact registers on the step after the gap
            // falls under CollisionRadius.
            if (length < Stats.CollisionRadius)
            {
                if (_target != null)
                {
                    _target.OnHit(_owner, _index, _skillStats);
                }

                if (Targets.Count > 0)
                {
                    _target = Targets[0];
                    _target.PreHit(_owner, _index, _skillStats, (_target.WorldPosition - WorldPos).Length / Stats.Speed);
                    Targets.RemoveAt(0);
                }
                else
                {
                    WantsRemove = true;
                }
            }
        }

        public void Destroy()
        {
            // This Destroy spawns nothing. Once the references are dropped, Simulate must not run
            // again.
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
