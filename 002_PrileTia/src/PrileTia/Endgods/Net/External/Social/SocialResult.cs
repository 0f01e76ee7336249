/*
 * Bind and unbind outcomes carried by ISocialResult.Result.
 */
namespace PrileTia.Endgods.Net.External.Social
{
	public enum SocialResult
	{
		BindSuccess,
		BindFailed,
		UnBindSuccess,
		UnBindFailed
	}
}
