// Stand-in for GoPlaySDK (not the real SDK): a sign-in service that knows the one local account named by the environment
// (PRILETIA_GOPLAY_USER / PRILETIA_GOPLAY_PASSWORD, bound to the local Facebook token PRILETIA_FB_TOKEN) plus the
// accounts registered during this run. Other credentials are refused. No network; events are raised before the call returns.
using System;
using System.Collections.Generic;

namespace GoPlaySDK
{
	public class Singleton<T> where T : class, new()
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new T();
				}
				return instance;
			}
		}
	}

	public enum SocialPlatforms
	{
		FaceBook
	}

	public enum Gender
	{
		Other
	}

	public enum Error
	{
		None,
		InvalidUsernameOrPassword,
		UsernameExists,
		InvalidInput,
		OauthUserNotExist
	}

	public interface IResult
	{
		bool Succeeded { get; }
		string Message { get; }
		Error ErrorCode { get; }
	}

	public class Profile
	{
		public int Id { get; set; }
		public string UserName { get; set; }
		public string NickName { get; set; }
		public string Email { get; set; }
	}

	public class LoginResult : IResult
	{
		public bool Succeeded { get; set; }
		public string Message { get; set; }
		public Error ErrorCode { get; set; }
		public Profile Profile { get; set; }
	}

	public class RegisterResult : IResult
	{
		public bool Succeeded { get; set; }
		public string Message { get; set; }
		public Error ErrorCode { get; set; }
		public Profile Profile { get; set; }
	}

	internal class LogOutResult : IResult
	{
		public bool Succeeded { get; set; }
		public string Message { get; set; }
		public Error ErrorCode { get; set; }
	}

	public class UserSession
	{
		public string SessionId { get; set; }
	}

	public class GoPlaySdk : Singleton<GoPlaySdk>
	{
		private class Account
		{
			public string Password;
			public Profile Profile;
		}

		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		private string facebookToken;
		private Account local;
		private int nextId = 1;

		public event Action<IResult> OnLogin;
		public event Action<IResult> OnRegister;
		public event Action<IResult> OnLogOut;

		public GoPlaySdk()
		{
			UserSession = new UserSession();
			string user = Setting("PRILETIA_GOPLAY_USER", "localplayer");
			if (!string.IsNullOrEmpty(user))
			{
				local = Add(user, Setting("PRILETIA_GOPLAY_PASSWORD", "localpass"), user + "@localhost", user);
				facebookToken = Setting("PRILETIA_FB_TOKEN", "local-facebook-token");
			}
		}

		public UserSession UserSession { get; private set; }

		public void Login(string username, string password)
		{
			Account account;
			LoginResult result = new LoginResult();
			if (username != null && accounts.TryGetValue(username, out account) && account.Password == password)
			{
				Succeed(result, account);
			}
			else
			{
				result.ErrorCode = Error.InvalidUsernameOrPassword;
				result.Message = "Invalid username or password.";
			}
			Raise(OnLogin, result);
		}

		/// <summary>Only the local account is bound to a social login, and only to the local Facebook token.</summary>
		public void Login(SocialPlatforms platform, string token)
		{
			LoginResult result = new LoginResult();
			if (local != null && facebookToken != null && token == facebookToken)
			{
				Succeed(result, local);
			}
			else
			{
				result.ErrorCode = Error.OauthUserNotExist;
				result.Message = "No account is bound to this " + platform + " login.";
			}
			Raise(OnLogin, result);
		}

		public void Register(string username, string password, string email, string nickname, Gender gender, string referralId)
		{
			RegisterResult result = new RegisterResult();
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			{
				result.ErrorCode = Error.InvalidInput;
				result.Message = "Username and password are required.";
			}
			else if (accounts.ContainsKey(username))
			{
				result.ErrorCode = Error.UsernameExists;
				result.Message = "Username already exists.";
			}
			else
			{
				Account account = Add(username, password, email, nickname);
				result.Succeeded = true;
				result.Profile = account.Profile;
				UserSession.SessionId = "session-" + account.Profile.Id + "-" + Guid.NewGuid().ToString("N");
			}
			Raise(OnRegister, result);
		}

		public void LogOut()
		{
			UserSession.SessionId = string.Empty;
			LogOutResult result = new LogOutResult();
			result.Succeeded = true;
			Raise(OnLogOut, result);
		}

		/// <summary>Unbinds the social login that the token belongs to; later logins with it find no account.</summary>
		public void UnBindOAuth(string token)
		{
			if (token != null && token == facebookToken)
			{
				facebookToken = null;
			}
		}

		private Account Add(string username, string password, string email, string nickname)
		{
			Account account = new Account();
			account.Password = password;
			account.Profile = new Profile();
			account.Profile.Id = nextId++;
			account.Profile.UserName = username;
			account.Profile.NickName = nickname;
			account.Profile.Email = email;
			accounts[username] = account;
			return account;
		}

		private void Succeed(LoginResult result, Account account)
		{
			result.Succeeded = true;
			result.Profile = account.Profile;
			UserSession.SessionId = "session-" + account.Profile.Id + "-" + Guid.NewGuid().ToString("N");
		}

		private static void Raise(Action<IResult> handler, IResult result)
		{
			if (handler != null)
			{
				handler(result);
			}
		}

		private static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return value ?? fallback;
		}
	}
}
