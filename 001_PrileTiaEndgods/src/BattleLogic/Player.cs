/*
 * Holds one battle participant's team, health, mana, regeneration rates, cooldown lists, and the
 * heroes, combos and skins it chose.
 */
namespace PrileTia.Endgods.BattleLogic
{
    using PrileTia.Endgods.Domain;
    using System.Collections.Generic;

    public class Player
    {
        public int PlayerIndex;
        public int TeamIndex;
        public int InitialHealth;
        public int InitialMana;
        public int CurrentHealth;
        public int CurrentMana;
        /// <summary>
        /// Starts at 2 and HealthRegenRate at 0 unless set after construction.
        /// </summary>
        public int ManaRegenRate = 2;
        public int HealthRegenRate = 0;
        public bool IsReady;
        public List<float> Cooldown = new List<float>();
        public List<float> ComboCooldown = new List<float>();
        public List<Domain.HeroInfo.HeroStats> ChosenHeroes;
        public List<Domain.Battle.ComboInfo> ChosenCombos;
        public List<int> ChosenSkins;
    }
}
