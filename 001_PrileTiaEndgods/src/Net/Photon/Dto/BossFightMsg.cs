/*
 * Message pair for a boss fight: the request carries an action code with the chosen boss, damage,
 * duration and faction, and the response returns the action with tries, experience, the boss list
 * and the selected boss.
 */
using PrileTia.Endgods.Domain;
using System.Collections.Generic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BossFightRequest : BaseRequestMsg
    {
        public int Action { get; set; }

        /// <summary>
		/// Boss selected fot playing
		/// </summary>
        public int BossId { get; set; }

        public int Damage { get; set; }

        public int Duration { get; set; }

        public UserType.Faction Faction { get; set; }
    }

    public class BossFightResponse : BaseResponseMsg
    {
        public int Action { get; set; }

        public int ToDayTries { get; set; }

        public int EndMatchExp { get; set; }

        /// <summary>
        /// List of boss currently available
        /// </summary>
        public List<BossInfo> BossList { get; set; }

        public BossInfo SelectedBoss { get; set; }
    }
}
