using System.Collections.Generic;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A player's collection. The purchased-hero tables are keyed by the hero id as a string and
    /// hold the skin the hero wears; the decks are keyed by deck name.
    /// </summary>
    public class GameInfo
    {
        public Dictionary<string, HeroSkins> HeavenHeroesPurchased { get; set; }
        public Dictionary<string, HeroSkins> HellHeroesPurchased { get; set; }
        public List<int> HeavenHeroesUnlocked { get; set; }
        public List<int> HellHeroesUnlocked { get; set; }
        public List<int> HeroSkinCollected { get; set; }
        public List<int> PortraitsCollected { get; set; }
        public Dictionary<string, Deck> HeroesDeck { get; set; }
        public List<GiftListItem> GiftsList { get; set; }

        /// <summary>
        /// Every collection starts empty, so a new player's info can be searched at once.
        /// </summary>
        public GameInfo()
        {
            HeavenHeroesPurchased = new Dictionary<string, HeroSkins>();
            HellHeroesPurchased = new Dictionary<string, HeroSkins>();
            HeavenHeroesUnlocked = new List<int>();
            HellHeroesUnlocked = new List<int>();
            HeroSkinCollected = new List<int>();
            PortraitsCollected = new List<int>();
            HeroesDeck = new Dictionary<string, Deck>();
            GiftsList = new List<GiftListItem>();
        }
    }
}
