/*
 * Account kinds; the default 0 is ActualAccount, and both guest aliases equal 1.
 */
namespace PrileTia.Endgods.UserType
{
	public enum AccountType
	{
		ActualAccount,
		GuestAccount,
		GameMasterAccount,
		// The client's spellings.
		Guest = GuestAccount,
		GUEST = GuestAccount
	}
}
