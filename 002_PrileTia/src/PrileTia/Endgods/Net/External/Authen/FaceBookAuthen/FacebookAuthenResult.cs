/*
 * Carries the outcome of an external-provider login: the user ID, the access token and its expiry
 * time, the login result, and which provider produced it.
 */
using System;
using PrileTia.Endgods.Net.Web.Enum;

namespace PrileTia.Endgods.Net.External.Authen.FacebookAuthen {
	public class FacebookAuthenResult : IAuthenResult {
		public FacebookAuthenResult() {
		}

		#region IAuthenResult implementation

		public string UserId {
			get;
			set;
		} 

		public string AccessToken {
			get;
			set;
		}

		public DateTime AccessTokenExpireDate {
			get;
			set;
		}

		public LoginResult Result {
			get;
			set;
		}

		public ExternalProvider ProviderType {
			get;
			set;
		}
		#endregion
	}
}
