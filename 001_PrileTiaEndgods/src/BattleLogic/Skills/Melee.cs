/*
 * Single-target melee attack built on GenericAttack. FindTargets filters the match's active heroes
 * by team, visibility, lane and pending removal. It then keeps those within range and inside the
 * attack arc and reduces them to the one hero Sorter ranks first, so Targets holds at most one
 * entry. WantsExecute runs that search and, for Artifact attacks, turns the owner toward the pick.
 */
using System;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Melee : GenericAttack
    {
        private float _smalestRangeSq;
        private IHero _currentTarget;

        public override bool WantsExecute()
        {
            FindTargets();
            // Only Artifact attacks re-aim the owner, and IsDirty is set together with the new
            // Direction.
            if (Stats.Type == BattleAttackType.Artifact && Targets.Count > 0)
            {
                Owner.Direction = (Targets[0].WorldPosition - Owner.WorldPosition).Unit();
                Owner.IsDirty = true;
            }

            return Targets.Count > 0;
        }

        public override System.Collections.Generic.List<IHero> FindTargets()
        {
            _smalestRangeSq = float.MaxValue;
            _currentTarget = null;

            Targets.Clear();
            for (int i = 0; i < Match.ActiveHeroes.Count; i++)
            {
                IHero hero = Match.ActiveHeroes[i];

                bool teamCheck = Stats.TargetType == BattleTargetFilter.All ||
                                 (hero == Owner && Stats.TargetType == BattleTargetFilter.Self) ||
                                 (hero.PlayerIndex == Owner.PlayerIndex && hero.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally) ||
                                 (hero.TeamIndex == Owner.TeamIndex && hero.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team) ||
                                 (hero.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);

                // An Artifact attack never takes a hero without invisibility, while other attack
                // types do; a hero with invisibility is taken only if its flags lack at least one
                // bit of Stats.Type.
                bool invCheck = (hero.CurrentInvisibility == BattleAttackType.None && Stats.Type != BattleAttackType.Artifact) || (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & Stats.Type) != Stats.Type);
                bool laneCheck = hero.Stats.NoLaneCheck || Stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                                 (hero.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                 (hero.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different) ||
                                 hero.LaneIndex == Owner.Match.Map.LaneCount;  // hero on artifact lane is allways blocked

                if (!teamCheck || !invCheck || !laneCheck || hero.WantsRemove)
                    continue;

                // A CosArc of -1 disables the arc; otherwise the cosine between the facing and the
                // direction to the hero must reach CosArc, so 0.5 allows 60 degrees to either
                // side.
                bool inFront = Stats.CosArc == -1 || Vector3D.Dot(Owner.Direction, (hero.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                bool rangeCheck = false;
                float dist;
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var dist_ = Owner.WorldPosition - hero.WorldPosition;
                    var dirDist = Math.Abs(dist_.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;

                    var perpendiculaDir = Domain.Vector3D.CrossProduct(hero.Direction, new Domain.Vector3D(0, 1, 0)).Unit();
                    var sideDist = Math.Abs(dist_.ScalarProject(perpendiculaDir)) - hero.Stats.HalfWidth;

                    rangeCheck = dirDist <= Stats.Range && sideDist < Stats.Range;
                    // For rectangles the smaller of the two edge gaps, squared, serves as the
                    // hero's distance.
                    dist = Math.Min(dirDist, sideDist);
                    dist *= dist;
                }
                else
                {
                    dist = (hero.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius;
                    rangeCheck = dist <= RangeSquared;
                }

                // The first hero passing range and arc becomes the pick; a later one replaces it
                // only when Sorter.Compare returns -1 against the current pick.
                int sortResult = _currentTarget == null ? -1 : Sorter.Compare(hero, _currentTarget);
                if (rangeCheck && inFront && sortResult == -1)
                {
                    _currentTarget = hero;
                    _smalestRangeSq = dist;
                }
            }

            if (_currentTarget != null)
                Targets.Add(_currentTarget);

            return Targets;
        }
    }
}
