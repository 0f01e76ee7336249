/*
 * CupidCharm reuses Range's setup, timing and Shoot and replaces only target selection. Both
 * WantsExecute and each hit in Range.Simulate therefore pick targets through this override. Its
 * rules match the base filter, except that targets in the lane index equal to the map's lane count
 * get no exception, and any hero already marked or affected by Possess is left out. Qualifying
 * heroes are sorted with the base _sorter, so Targets[0] is the hero the owner turns to.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class CupidCharm : Range
    {
        public override List<IHero> FindTargets()
        {
            // Targets is the shared base list, cleared so each call rebuilds it from the current
            // ActiveHeroes.
            Targets.Clear();
            for (var b = 0; b < Match.ActiveHeroes.Count; b++)
            {
                var target = Match.ActiveHeroes[b];
                // Self matches only the owner, while Ally and Team exclude the owner by UniqueId.
                // Ally compares PlayerIndex and Team compares TeamIndex.
                var canTargetType = (Stats.TargetType == BattleTargetFilter.All) || (target == Owner && Stats.TargetType == BattleTargetFilter.Self)
                                                            || (target.PlayerIndex == Owner.PlayerIndex && target.UniqueId != Owner.UniqueId &&
                                                                Stats.TargetType == BattleTargetFilter.Ally)
                                                            || (target.TeamIndex == Owner.TeamIndex && target.UniqueId != Owner.UniqueId &&
                                                                Stats.TargetType == BattleTargetFilter.Team)
                                                            || (target.TeamIndex != Owner.TeamIndex &&
                                                                Stats.TargetType == BattleTargetFilter.Enemy);

                var canLaneTarget = target.Stats.NoLaneCheck || ((Stats.LaneFilterType == BattleTargetLaneFilter.All) || (target.LaneIndex == Owner.LaneIndex &&
                                                                 Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                                                                || (target.LaneIndex != Owner.LaneIndex &&
                                                                    Stats.LaneFilterType == BattleTargetLaneFilter.Different));

                // An Artifact attack never hits a target with zero invisibility; it hits only a
                // target whose invisibility flags lack some Artifact bit. An Unblockable attack
                // hits regardless.
                var canBeHit = (Stats.Type == BattleAttackType.Unblockable || target.CurrentInvisibility == 0 && Stats.Type != BattleAttackType.Artifact)
                               || (target.CurrentInvisibility != 0 &&
                                   (target.CurrentInvisibility & Stats.Type) != Stats.Type);

                var isInRange = false;
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaPosition = Owner.WorldPosition - target.WorldPosition;
                    var longDistance = Math.Abs(deltaPosition.ScalarProject(target.Direction)) -
                                       target.Stats.CollisionRadius;
                    var sideDir = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1)).Unit();
                    var sideDistance = Math.Abs(deltaPosition.ScalarProject(sideDir)) - target.Stats.HalfWidth;
                    // The long axis uses <= but the side uses a strict <, so a target exactly
                    // Range away sideways is out.
                    isInRange = longDistance <= Stats.Range && sideDistance < Stats.Range;
                }
                else
                {
                    var distance = (target.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    isInRange = distance <= RangeSquared;
                }

                // The offset is normalised here, so the arc test does not depend on distance, as in
                // the base class.
                var isCosArc = Stats.CosArc == -1 ||
                                Vector3D.Dot(Owner.Direction, (target.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                // A target is skipped if Possess appears in its effect invisibility or among the
                // effects already applied to it, so a possessed hero is not charmed again.
                var canBePossesed = (target.CurrentEffectInvisibility & BattleSkillEffectType.Possess) !=
                                    BattleSkillEffectType.Possess &&
                                    (target.AppliedSkillEffectTypes & BattleSkillEffectType.Possess) !=
                                    BattleSkillEffectType.Possess;

                var allow = canTargetType && canLaneTarget && canBeHit && isInRange && isCosArc && canBePossesed;
                if (allow)
                {
                    Targets.Add(target);
                }
            }
            // The sort decides which hero lands in Targets[0], the one WantsExecute and Shoot
            // face.
            Targets.Sort(_sorter);
            return Targets;
        }
    }
}
