/*
 * Declares a plain data holder of four integer settings, life and mana amounts each paired with an
 * interval, with no behaviour of its own.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using Newtonsoft.Json;

namespace PrileTia.Endgods.BattleLogic.Skills {
    public class Bloodhowler2MeleeExtra {
        public int LifeStealAmount;
        public int LifeStealInterval;
        public int ManaStealAmount;
        public int ManaStealInterval;
    }
}
