namespace PrileTia.Endgods.Net.External.Social
{
	/// <summary>
	/// What a provider needs to bind an account; the Facebook one needs nothing.
	/// </summary>
	public interface ISocialData
	{
	}
}
