namespace PrileTia.Endgods.Net.External.Social
{
	/// <summary>
	/// Outcome of a bind or unbind; the user id and token are set on success only.
	/// </summary>
	public interface ISocialResult
	{
		SocialResult Result { get; }

		string UserId { get; }

		string AccessToken { get; }
	}
}
