namespace PrileTia.Endgods.Net.External.Authen
{
	public delegate void OnLoggedInResult(IAuthenResult result);

	/// <summary>
	/// A sign-in service outside the game (Facebook). Login reports its outcome through
	/// OnLoggedInResult, possibly later, after the service's own dialogs.
	/// </summary>
	public interface IAuthenProvider
	{
		event OnLoggedInResult OnLoggedInResult;

		void Login(IAuthenData data);

		void LogOut(IAuthenData data = null);
	}
}
