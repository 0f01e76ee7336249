/*
 * A homing projectile that picks one hero, flies toward it each tick and hits it once it is within
 * collision range. Init takes the first hero passed in, or else scans the match's active heroes by
 * the skill's target and lane filters, visibility and a priority-distance sort, then warns the
 * chosen hero through PreHit with the expected travel time. Simulate follows the target's current
 * position and, on arrival, calls OnHit, raises the hit event and flags removal. Destroy drops
 * Stats, owner and match, so Simulate must not run after it.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;


namespace PrileTia.Endgods.BattleLogic.Projectiles
{
    public class Projectile : IProjectile
    {
        public uint UniqueId { get; private set; }
        public bool WantsRemove { get; protected set; }
        public Vector3D WorldPos { get; set; }
        public ProjectileStats Stats { get; private set; }
        public int TeamIndex {get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed {get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition { get; private set; } 

        IHero _owner;
        byte _index;
        HeroSkillStats _skillStats;
        Match _match;
        IHero _target;
        Vector3D _targetLastPost;

        public Projectile(ProjectileStats stats)
        {
            Stats = stats;
        }


        public void Init(uint uniqueId,  IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.LaneIndex;
            _owner = owner;
            _index = attackIndex;
            // The skill row is picked by attackIndex, so the index must be valid for the owner's
            // skill list.
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            WorldPos = _owner.WorldPosition;
           
            // The sort is only used for pairwise comparison in the scan below. A Compare result of
            // -1 is taken to mean the candidate ranks ahead of the current pick.
            HeroSort sort = new HeroSort();
            sort.Owner = owner;
            sort.Cond = BattleSortCondition.PriorityDistance;

            if (targets != null && targets.Count > 0)
            {
                _target = targets[0];
                _targetLastPost = _target.WorldPosition;
                // Travel time is straight-line distance over projectile speed, so a hero 10 units
                // away at speed 5 gives 2 seconds. The target can move, so this is only an
                // estimate.
                var timeToUnitCone = (_targetLastPost - WorldPos).Length / Stats.Speed;
                _target.PreHit(_owner, _index, _skillStats, timeToUnitCone);
            }
            else
            {
                for (var i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    var t = _match.ActiveHeroes[i];
                    var targetAll = _skillStats.TargetType == BattleTargetFilter.All;
                    var targetSelf = t == owner && _skillStats.TargetType == BattleTargetFilter.Self;
                    var targetAlly = t.PlayerIndex == owner.PlayerIndex && t.UniqueId != owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Ally;
                    var targetTeam = t.TeamIndex == owner.TeamIndex && t.UniqueId != owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team;
                    var targetEnemy = t.TeamIndex != owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy;
                    var targetOk = targetAll || targetSelf || targetAlly || targetTeam || targetEnemy;
                    var laneAny = _skillStats.LaneFilterType == BattleTargetLaneFilter.All;
                    var laneSame = t.LaneIndex == owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same;
                    var laneDifferent = t.LaneIndex != owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different;
                    var laneOk = laneAny || laneSame || laneDifferent;
                    // A hero counts as hidden only when its invisibility flags cover every bit of
                    // the skill's type. A partial overlap still leaves it visible.
                    var isVisible = t.CurrentInvisibility == BattleInvisibilityType.Normal ||
                               ((t.CurrentInvisibility & _skillStats.Type) != _skillStats.Type);
                    // With no pick yet, the result is forced to -1, so the first hero that passes
                    // all the filters is always taken.
                    int sortResult = _target == null ? -1 : sort.Compare(t, _target);
                    if(targetOk && laneOk && isVisible && sortResult == -1)
                    {
                        _target = t;
                        _targetLastPost = _target.WorldPosition;
                    }
                }
                var timeToUnit = (_targetLastPost - WorldPos).Length / Stats.Speed;
                if (_target != null)
                    _target.PreHit(_owner, _index, _skillStats, timeToUnit);
            }
        }

        public void Simulate(float deltaTime)
        {
            if (_target != null)
                _targetLastPost = _target.WorldPosition;
            Vector3D dir = _targetLastPost - WorldPos;
            float len = dir.Length;
            // The step is capped at the remaining distance so it never overshoots. At speed 20 and
            // deltaTime 0.1 it moves 2 units, but with 1.5 left it moves 1.5.
            WorldPos += dir.Unit() * Math.Min(Stats.Speed * deltaTime, len);

            // The check uses the distance measured before this tick's move. A projectile that has
            // just reached its aim point therefore hits on the next tick, when len is 0.
            if (len < Stats.CollisionRadius)
            {
                if (_target != null)
                {
                    _target.OnHit(_owner, _index , _skillStats);
                    _owner.Match.RaiseProjectileHitEvent(UniqueId, Stats);
                }
                // Removal is flagged even without a target, so an untargeted projectile vanishes
                // on arrival without dealing damage.
                WantsRemove = true;
            }
        }

        public void Destroy()
        {
            Stats = null;
            _owner = null;
            _match = null;
        }

    }
}
