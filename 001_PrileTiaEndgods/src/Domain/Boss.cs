/*
 * Data for a boss event and its ranked leaderboard: BossInfo holds health, timing, status and
 * reward settings, BossReward maps a rank range to prizes, and BossLeaderboardEntry is one ranked
 * row.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Endgods.Domain
{
    #region Boss Info

    public class BossReward
    {
        public int RankStart { get; set; }
        public int RankEnd { get; set; }
        public RewardInfo Prizes { get; set; }
    }

    public class BossInfo
    {
        public int UId { get; set; }
        public int BossId { get; set; }
        public int Health { get; set; }
        public int CurHealth { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? KilledTime { get; set; }
        public long KillerUid { get; set; }
        public BossStatus Status { get; set; }

        /// <summary>
        /// Derived only from Status; the health values are not consulted.
        /// </summary>
        public bool IsAlive
        {
            get { return Status == BossStatus.Alive; }
        }

        public int BaseExpReward { get; set; }

        public int ExpPerDmgReward { get; set; }

        public int MaxExpReward { get; set; }

        public int EntranceFee { get; set; }

        public int MatchDuration { get; set; }


        public CurrencyType CurrencyType { get; set; }
        public List<BossReward> Rewards { get; set; }

        /// <summary>
        /// Linear reward capped at MaxExpReward: with base 10, 2 per damage and cap 100, 30 damage
        /// gives 70, while 50 damage gives 110 and returns 100. There is no lower bound, so
        /// negative damage can give less than the base.
        /// </summary>
        public int GetExpForDamage(int damage)
        {
            var reward = BaseExpReward + ExpPerDmgReward * damage;
            return reward > MaxExpReward ? MaxExpReward : reward;
        }
    }

    #endregion

    #region Leaderboard

    public class BossLeaderboardEntry
    {
        public int Rank { get; set; }
        public long UId { get; set; }
        public string Name { get; set; }
        public int Damaged { get; set; }
        public int Duration { get; set; }
        public int TotalMatch { get; set; }
        public int PortraitId { get; set; }
        public int RankChange { get; set; }
    }

    #endregion
}
