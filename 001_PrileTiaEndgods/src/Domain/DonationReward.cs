/*
 * Records for a shared donation goal and its contributions: DonationReward tracks expected versus
 * collected amount, donation count, currencies, reward and status, and DonationLog stores one
 * user's donation with display details.
 */
using System;

namespace PrileTia.Endgods.Domain
{
    public class DonationReward
    {
        public long Id { get; set; }
        public int ExpectedAmount { get; set; }
        public int CurrentAmount { get; set; }
        public int DonationsCount { get; set; }
        public CurrencyType Currency { get; set; }
        public CurrencyType RewardCurrency { get; set; }
        public int RewardAmount { get; set; }
        public RewardType RewardType { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// EndTime and ActiveTime are nullable, so either can be absent, while StartTime cannot be
        /// null.
        /// </summary>
        public DateTime? EndTime { get; set; }
        public DateTime? ActiveTime { get; set; }
        public int Duration { get; set; }
        public DonationRewardStatus Status { get; set; }
    }

    public class DonationLog
    {
        public long Id { get; set; }
        public long DId { get; set; }
        public long UId { get; set; }
        public long Amount { get; set; }
        public DateTime CreaTime { get; set; }
        public string BattleTag { get; set; }
        public int PortraitId { get; set; }
        public int Rank { get; set; }
    }
}
