/*
 * Rewards for reaching a level in a faction: gold, gems, and lists of skin and portrait ids.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Domain.HeroInfo
{
    public class FactionLevelReward
    {
        public int Level { get; set; }
        public Faction Faction { get; set; }
        public int Gold { get; set; }
        public int Gem { get; set; }
        public System.Collections.Generic.List<int> Skin { get; set; }
        public System.Collections.Generic.List<int> Portrait { get; set; }
    }
}
