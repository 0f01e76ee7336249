/*
 * Counts this hero's trap placements and hits. PlaceTrap registers the trap with this player's
 * Artifact on the given lane and places it there, HandleLaneHit adds one hit, and ActiveTraps is
 * placements minus hits.
 */
using PrileTia.Endgods.BattleLogic.Traps;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Heroes
{
    public class Zeus : Hero
    {
        private int _activatedCount;
        private int _hitCount;

        public int ActiveTraps
        {
            get { return _activatedCount - _hitCount; }
        }

        public bool IsReady { get; private set; }
        
		public Zeus(HeroStats stats)
            : base(stats)
        {
        }

        public void HandleLaneHit(int laneIndex)
        {
            _hitCount++;
        }

        public void PlaceTrap(ZeusTrap zeusTrap, int laneIndex)
        {
            foreach (var activeHero in Match.ActiveHeroes)
            {
                if (activeHero is Artifact)
                {
					if (activeHero.PlayerIndex == PlayerIndex && activeHero.LaneIndex == laneIndex) {
						zeusTrap.Register(activeHero);
						zeusTrap.WorldPosition = activeHero.WorldPosition;
						zeusTrap.IsDirty = true;
						break;
					}
				}
            }

            _activatedCount++;
            // Ready once placements equal the map's lane count. A placement counts even when no
            // matching Artifact was found.
            IsReady = _activatedCount == Match.Map.LaneCount;
        }
        
    }
}
