/*
 * Overrides Range's Shoot to spawn from the owner's world position with an empty target list.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;

namespace PrileTia.Endgods.BattleLogic.Skills {
    public class ThorRange : Range {
        protected override void Shoot() {
            Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex, new List<IHero>(), Owner.WorldPosition);
        }
    }
}
