using System.Collections.Generic;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A saved line-up: the chosen heroes, the skin worn by each (0 for the default look, same
    /// order as SelectedHeroes) and the chosen combos.
    /// </summary>
    public class Deck
    {
        public Faction Faction { get; set; }
        public List<int> SelectedHeroes { get; set; }
        public List<int> SelectedSkins { get; set; }
        public List<int> SelectedCombos { get; set; }

        /// <summary>
        /// The lists start empty, so a new deck can be filled with Add.
        /// </summary>
        public Deck()
        {
            SelectedHeroes = new List<int>();
            SelectedSkins = new List<int>();
            SelectedCombos = new List<int>();
        }
    }
}
