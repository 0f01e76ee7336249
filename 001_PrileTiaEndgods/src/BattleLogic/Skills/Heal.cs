/*
 * Picks heal targets by overriding the base class's target search. Each active hero is tested
 * against the skill's team, lane, invisibility, cone and distance filters. Only wounded, living
 * heroes that pass all of them are collected into the shared Targets list, which is cleared and
 * refilled on every call.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using UnityEngine;

namespace PrileTia.Endgods.BattleLogic.Skills {
public class Heal : GenericAttack {

    public override List<IHero> FindTargets() {
        Targets.Clear();
        for (int i = 0; i < Match.ActiveHeroes.Count; i++) {
            IHero target = Match.ActiveHeroes[i];

            var allTargetSingle = Stats.TargetType == BattleTargetFilter.All
                || (target == Owner && Stats.TargetType == BattleTargetFilter.Self)
                || (target.PlayerIndex == Owner.PlayerIndex && target.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally)
                || (target.TeamIndex == Owner.TeamIndex && target.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team)
                || (target.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);

            bool allRangeSingle;
            if (!target.Stats.NoLaneCheck) {
                allRangeSingle = Stats.LaneFilterType == BattleTargetLaneFilter.All
                    || (target.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                    || (target.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different);
            }
            else {
                allRangeSingle = true;
            }

            // A visible target passes unless the skill is of Artifact type. An invisible one
            // passes only when its invisibility flags do not cover every bit of the skill's type,
            // so invisibility A|B blocks a type-A skill because (A|B)&A equals A.
            var allowedSingle = (target.CurrentInvisibility == BattleAttackType.None && Stats.Type != BattleAttackType.Artifact)
                || (target.CurrentInvisibility != BattleAttackType.None && (target.CurrentInvisibility & Stats.Type) != Stats.Type);

            // A CosArc of -1 turns off the cone test. The dot product uses the unit offset, so the
            // result does not depend on distance.
            var arcSingle = Stats.CosArc == -1f || Vector3D.Dot(Owner.Direction, (target.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

            var rangeSingle = false;
            // Rectangular targets use raw, unsquared distances. l is the gap along the target's
            // facing minus its CollisionRadius, and r is the gap across it minus HalfWidth; both
            // are compared with Range.
            if (target.Stats.ShapeType == HeroShapeType.Rectangle) {
                var c1 = Owner.WorldPosition - target.WorldPosition;

                var l = System.Math.Abs(c1.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;

                var forward = Vector3D.CrossProduct(target.Direction, new Vector3D(0f, 1f, 0f)).Unit();
                var r = System.Math.Abs(c1.ScalarProject(forward)) - target.Stats.HalfWidth;

                rangeSingle = l <= Stats.Range && r < Stats.Range;
            }
            else {
                // Squared radii are subtracted from the squared centre distance, rather than the
                // radii from the distance. Centres 5 apart with radii 1 and 1 give 25 - 1 - 1 =
                // 23, which is in range for a Range of 5.
                var squareDist = (target.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                rangeSingle = squareDist <= RangeSquared;
            }

            if (allTargetSingle && allRangeSingle && rangeSingle && allowedSingle && arcSingle) {
                // Heroes at full health are skipped, so when nobody is hurt the returned list is
                // empty.
                if (target.Health < target.Stats.Health && target.CurrentState != HeroStatus.Dead)
                    Targets.Add(target);
            }


        }
        return Targets;
    }
}
}
