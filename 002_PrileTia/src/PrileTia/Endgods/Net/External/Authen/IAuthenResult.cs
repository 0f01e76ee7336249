using System;
using PrileTia.Endgods.Net.Web.Enum;

namespace PrileTia.Endgods.Net.External.Authen
{
	/// <summary>
	/// Outcome of a provider sign-in; the user id and token are set on success only.
	/// </summary>
	public interface IAuthenResult
	{
		string UserId { get; set; }

		string AccessToken { get; set; }

		DateTime AccessTokenExpireDate { get; set; }

		LoginResult Result { get; set; }

		ExternalProvider ProviderType { get; set; }
	}
}
