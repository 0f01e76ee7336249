namespace PrileTia.Endgods.Net.External.Authen
{
	public enum LoginResult
	{
		SUCCESS,
		FAIL
	}

	/// <summary>
	/// The other spelling of LoginResult some callers use.
	/// </summary>
	public static class AuthenResult
	{
		public const LoginResult Success = LoginResult.SUCCESS;
		public const LoginResult Fail = LoginResult.FAIL;
	}
}
