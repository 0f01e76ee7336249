namespace PrileTia.Endgods.UserType
{
	/// <summary>
	/// DAILY is 0 and so is the default value; WORLD is 3.
	/// </summary>
	public enum LeaderboardType
	{
		DAILY,
		WEEKLY,
		MONTHLY,
		WORLD,
		// The client's spellings: the current (monthly) board.
		CURRENT = MONTHLY,
		Short_Term = MONTHLY
	}
}
