using PrileTia.Endgods.BattleLogic.Traps;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Heroes
{
    /// <summary>
    /// Zeus's counterpart. Zeus guards its own player's artifacts and counts the enemy's hits on
    /// them; Hades marks the opposing player's artifacts and counts the hits its own player lands
    /// there. Once every lane's mark has been hit, its ZeusHealthDamage skill may fire.
    /// </summary>
    public class Hades : Hero
    {
        private int _placedCount;
        private int _hitCount;

        /// <summary>
        /// Marks placed minus lanes hit.
        /// </summary>
        public int RemainingTraps
        {
            get { return _placedCount - _hitCount; }
        }

        public bool IsReady { get; private set; }

        public Hades(HeroStats stats)
            : base(stats)
        {
        }

        public void HandleLaneHit(int laneIndex)
        {
            _hitCount++;
        }

        public void PlaceTrap(ZeusTrap zeusTrap, int laneIndex)
        {
            // The trap is attached to the other player's Artifact on that lane. When there is
            // none, the trap stays unregistered but is still counted.
            foreach (var activeHero in Match.ActiveHeroes)
            {
                if (activeHero is Artifact)
                {
                    if (activeHero.PlayerIndex != PlayerIndex && activeHero.LaneIndex == laneIndex)
                    {
                        zeusTrap.Register(activeHero);
                        zeusTrap.WorldPosition = activeHero.WorldPosition;
                        zeusTrap.IsDirty = true;
                        break;
                    }
                }
            }

            _placedCount++;
            // Ready once a mark is placed on every lane.
            IsReady = _placedCount == Match.Map.LaneCount;
        }
    }
}
