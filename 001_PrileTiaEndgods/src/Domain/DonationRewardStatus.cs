namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// Inactive is -1, below the zero Pending default.
    /// </summary>
    public enum DonationRewardStatus
    {
        Pending = 0,
        Donating = 1,
        Reached = 2,
        Active = 3,
        Inactive = -1,
        // The client's spellings: collecting donations, goal reached, reward running.
        NEW = Donating,
        IN_PROGRESS = Reached,
        SUCCEEDED = Active,
    }
}
