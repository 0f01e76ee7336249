/*
 * Orders heroes relative to Owner by Cond. It can sort by squared distance from Owner, by
 * Stats.TargetPriority, or by one key with the other as the tie-breaker. Both Owner and Cond must
 * be set before sorting, because the distance comparisons read Owner.WorldPosition. Both keys sort
 * ascending, so nearer or lower-priority heroes come first.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.BattleLogic
{
    public class HeroSort : IComparer<IHero>
    {
        public IHero Owner;
        public BattleSortCondition Cond;

        public int Compare(IHero x, IHero y)
        {
            switch (Cond)
            {
                case BattleSortCondition.Distance:
                    return CompareDistance(x, y);
                case BattleSortCondition.Priority:
                    return ComparePriority(x, y);
                case BattleSortCondition.DistancePriority:
                    var d = CompareDistance(x, y);

                    if (d != 0)
                        return d;

                    return ComparePriority(x, y);
                case BattleSortCondition.PriorityDistance:
                    var p = ComparePriority(x, y);

                    if (p != 0)
                        return p;

                    return CompareDistance(x, y);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private int ComparePriority(IHero x, IHero y)
        {
            // Equal priorities compare as 0, which lets the combined modes fall through to
            // distance.
            return x.Stats.TargetPriority > y.Stats.TargetPriority ? 1 : x.Stats.TargetPriority < y.Stats.TargetPriority ? -1 : 0;
        }

        private int CompareDistance(IHero x, IHero y)
        {
            // Squared lengths keep the same order as real distances, so no square root is needed.
            // For example, distances 3 and 4 compare as 9 and 16.
            float xDistSq = (x.WorldPosition - Owner.WorldPosition).LengthSquare;
            float yDistSq = (y.WorldPosition - Owner.WorldPosition).LengthSquare;

            return xDistSq > yDistSq ? 1 : xDistSq < yDistSq ? -1 : 0;
        }
	}
}
