/*
 * Flies a projectile in a straight line across the XZ plane from the owner's position, at an angle
 * in degrees taken from worldPos.X. Each Simulate step moves it and rebuilds the candidates
 * through FindTargets. It then hits every candidate inside the combined radius and adds each one
 * to an ignore list, so each hero is hit once. The projectile is flagged for removal after 100
 * world units or when its hits run out, and Destroy may spawn a follow-up entity.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain.StatisticsData;
using System;
using System.Collections.Generic;

namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    class DirectionFollowProjectile : IProjectile
    {
        public uint UniqueId { get; private set; }
        public bool WantsRemove { get; protected set; }
        public Vector3D WorldPos { get; set; }
        public ProjectileStats Stats { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition { get; private set; }

        private IHero Owner;
        private HeroSkillStats skillStats;
        private Match _match;

        private List<IHero> _targets;
        private List<IHero> _ignoreList;

        private float _degree;
        /// <summary>
        /// Hits left. Init maps MaxHits 0 to int.MaxValue, so zero means unlimited.
        /// </summary>
        private int _maxHits;

        private Vector3D _dir, _endPos;

        private byte _index;

        private float _totalFlyDist;

        public DirectionFollowProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            Owner = owner;
            _match = owner.Match;

            _index = attackIndex;

            // Initialize variables
            LaneIndex = owner.LaneIndex;
            TeamIndex = owner.TeamIndex;
            PlayerIndex = owner.PlayerIndex;
            // Only the X of worldPos is used, read as an angle in degrees. The start point is the
            // owner's position.
            _degree = worldPos.X;
            LanePosition = owner.LanePosition;
            WorldPos = owner.WorldPosition;

            // Initialize skill stat
            skillStats = owner.Stats.Skills[attackIndex];

            _targets = new List<IHero>();
            _ignoreList = new List<IHero>();

            _maxHits = Stats.MaxHits == 0 ? int.MaxValue : Stats.MaxHits;

            // Calculated Properties
            _dir = ConvertToXZ(_degree).Unit();
            _endPos = _dir * 100;
        }

        private void FindTargets()
        {
            _targets.Clear();
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];

                var targetAll = skillStats.TargetType == Domain.Enum.BattleTargetFilter.Default;
                var targetSelf = hero == Owner && skillStats.TargetType == Domain.Enum.BattleTargetFilter.Self;
                // Ally and Team exclude the owner by reference rather than by UniqueId.
                var targetAlly = hero != Owner && hero.PlayerIndex == Owner.PlayerIndex && skillStats.TargetType == Domain.Enum.BattleTargetFilter.Ally;
                var targetTeam = hero != Owner && hero.TeamIndex == Owner.TeamIndex && skillStats.TargetType == Domain.Enum.BattleTargetFilter.Team;
                var targetEnemy = hero.TeamIndex != Owner.TeamIndex && skillStats.TargetType == Domain.Enum.BattleTargetFilter.Enemy;

                var laneAny = skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Default;
                var laneSame = hero.LaneIndex == Owner.LaneIndex && skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Same;
                var laneDifferent = hero.LaneIndex != Owner.LaneIndex && skillStats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Different;

                var isVisible = hero.CurrentInvisibility == BattleInvisibilityType.None || (hero.CurrentInvisibility != BattleInvisibilityType.None && (hero.CurrentInvisibility & skillStats.Type) != (skillStats.Type));

                bool conditionTypeMet = targetAll || targetSelf || targetAlly || targetTeam || targetEnemy;
                bool conditionLaneMet = laneAny || laneSame || laneDifferent;

                // Ignore already hit heroes

                if (!_ignoreList.Contains(hero) && conditionTypeMet && conditionLaneMet && isVisible)
                {
                    _targets.Add(hero);
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            // Go forth 
            WorldPos += _dir * Stats.Speed * deltaTime;
            _totalFlyDist += Stats.Speed * deltaTime;

            // There is no early return here, so hits can still land on the step that flags
            // removal, as long as hits remain.
            if (_totalFlyDist > 100 || _maxHits == 0)
            {
                WantsRemove = true;
            }

            FindTargets();

            for (int i = 0; i < _targets.Count; i++)
            {
                var hero = _targets[i];

                // The squared distance minus the hero's squared radius is compared with the
                // projectile's squared radius. A distance of 3 and a hero radius of 2 give 9 - 4 =
                // 5, which is under a 2.5 radius (6.25), so the hero is hit.
                var sqrDist = (hero.WorldPosition - WorldPos).LengthSquare - (hero.Stats.CollisionRadius * hero.Stats.CollisionRadius);
                if (sqrDist < Stats.CollisionRadius * Stats.CollisionRadius && _maxHits > 0)
                {
                    // PreHit is sent with zero duration right before OnHit, and one hit event is
                    // raised per hero. Several heroes can be hit in one step while _maxHits lasts.
                    hero.PreHit(Owner, _index, skillStats, 0.0f);
                    _ignoreList.Add(hero);
                    hero.OnHit(Owner, _index, skillStats);
                    _match.RaiseProjectileHitEvent(UniqueId, Stats);

                    _maxHits--;
                }
            }
        }

        private Vector3D ConvertToXZ(float degree)
        {
            // Degrees become radians by multiplying by 3.14 / 180. An angle of 90 gives 1.57, a
            // direction of about (0, 0, 1).
            return new Vector3D((float)Math.Cos(degree * 3.14f / 180), 0, (float)Math.Sin(degree * 3.14f / 180));
        }

        public void Destroy()
        {
            // The spawn reads _match and Owner, so it must run before they are nulled.
            if (Stats.SpawnId != 0)
                _match.SpawnById(Owner, _index, Stats.SpawnType, Stats.SpawnId, LaneIndex);

            Stats = null;
            Owner = null;
            _match = null;

            _ignoreList.Clear();
        }
    }
}
