namespace PrileTia.Endgods.Net.External.Authen
{
	/// <summary>
	/// What a provider needs to sign in.
	/// </summary>
	public interface IAuthenData
	{
		string UserId { get; set; }

		string Token { get; set; }
	}
}
