namespace PrileTia.Endgods.Net.External.Social
{
	public delegate void OnBindAccountResult(ISocialResult result);

	public delegate void OnUnBindAccount(ISocialResult result);

	public delegate void OnUnBindAccountResult(ISocialResult result);

	/// <summary>
	/// A social network an account can be bound to (Facebook). BindingAccount answers through
	/// OnBindAccountResult; UnBindingAccount through OnUnBindAccount, once the provider has
	/// signed in; ExternalUnbind, which revokes the game's access, through OnUnBindAccountResult.
	/// </summary>
	public interface ISocialProvider
	{
		event OnBindAccountResult OnBindAccountResult;

		event OnUnBindAccount OnUnBindAccount;

		event OnUnBindAccountResult OnUnBindAccountResult;

		void BindingAccount(ISocialData data);

		void UnBindingAccount(ISocialData data);

		void ExternalUnbind();
	}
}
