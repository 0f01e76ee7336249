// Stand-in for the game's servers (not the real server): the account and leaderboard web APIs.
// A request is posted as JSON to .../<request type name> (the client's WebClientJson); the answer
// is the response DTO as JSON. GET requests go to the CDN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;
using PrileTia.Endgods.IAP;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util;
using Lb = PrileTia.Endgods.Net.Leaderboard.Dto;

namespace GameServer
{
	/// <summary>One HTTP listener: GET for the CDN's content, POST for the web APIs.</summary>
	public class HttpServer
	{
		private readonly Server _server;
		private readonly HttpListener _listener = new HttpListener();

		public HttpServer(Server server, int port)
		{
			_server = server;
			_listener.Prefixes.Add("http://" + server.Settings.Host + ":" + port + "/");
		}

		public void Start()
		{
			_listener.Start();
			Thread accept = new Thread(AcceptLoop);
			accept.IsBackground = true;
			accept.Name = "HttpServer";
			accept.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		private void AcceptLoop()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
			}
		}

		private void Answer(HttpListenerContext context)
		{
			int status = 200;
			byte[] body;
			string contentType = "application/json; charset=utf-8";
			try
			{
				string name = context.Request.Url.AbsolutePath.TrimEnd('/');
				name = name.Substring(name.LastIndexOf('/') + 1);
				if (context.Request.HttpMethod == "POST")
				{
					string text;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						text = reader.ReadToEnd();
					}
					string answer = _server.Web.Call(name, text);
					_server.Log("web " + name + " " + text + " -> " + answer);
					if (answer == null)
					{
						status = 404;
						answer = "{}";
					}
					body = Encoding.UTF8.GetBytes(answer);
				}
				else
				{
					contentType = "application/octet-stream";
					body = _server.Cdn.Get(name);
					_server.Log("cdn " + context.Request.Url.AbsolutePath + (body == null ? " -> 404" : " -> " + body.Length + " bytes"));
					if (body == null)
					{
						status = 404;
						body = new byte[0];
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("GameServer: " + ex);
				status = 500;
				body = Encoding.UTF8.GetBytes(ex.Message);
			}
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}
	}

	/// <summary>
	/// The handlers of the account API (001 Net/Web/Dto) and of the leaderboard API (001
	/// Net/Leaderboard/Dto): one Handle overload per request type.
	/// </summary>
	public class WebApi
	{
		private readonly Server _server;
		private readonly Random _random = new Random();

		public WebApi(Server server)
		{
			_server = server;
		}

		/// <summary>Runs the named request; null when no request type has that name.</summary>
		public string Call(string name, string json)
		{
			Assembly dtos = typeof(BaseRequest).Assembly;
			Type type = dtos.GetType("PrileTia.Endgods.Net.Web.Dto." + name) ?? dtos.GetType("PrileTia.Endgods.Net.Leaderboard.Dto." + name);
			MethodInfo handler = type == null ? null : GetType().GetMethod("Handle", new Type[] { type });
			if (handler == null)
			{
				return null;
			}
			object request = JsonConvert.DeserializeObject(string.IsNullOrEmpty(json) ? "{}" : json, type) ?? Activator.CreateInstance(type);
			object response;
			lock (_server.Sync)
			{
				response = handler.Invoke(this, new object[] { request });
			}
			return JsonConvert.SerializeObject(response);
		}

		private static string Now()
		{
			return DateTime.UtcNow.ToIso8601String();
		}

		private static T Fail<T>(ServerResult result) where T : BaseResponse, new()
		{
			T response = new T();
			response.Result = result;
			return response;
		}

		#region Checks

		private static ServerResult CheckUsername(string username)
		{
			return string.IsNullOrEmpty(username) || username.Length < 3 || username.Length > 30 || !username.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '@' || c == '-')
				? ServerResult.INVALID_USERNAME : ServerResult.SUCCESS;
		}

		private static ServerResult CheckPassword(string password)
		{
			return string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 15 ? ServerResult.INVALID_PASSWORD : ServerResult.SUCCESS;
		}

		private static bool ValidEmail(string email)
		{
			int at = string.IsNullOrEmpty(email) ? -1 : email.IndexOf('@');
			return at > 0 && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".") && email.IndexOf(' ') < 0;
		}

		private bool EmailUsed(string email, Account except)
		{
			return _server.Accounts.Values.Any(a => a != except && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		private string Code()
		{
			return _random.Next(100000, 999999).ToString();
		}

		#endregion

		#region Register and login

		public RegisterGuestResponse Handle(RegisterGuestRequest r)
		{
			Account a = _server.NewAccount(AccountType.GuestAccount, r.Nickname);
			string token = _server.IssueToken(a);
			a.Password = token;
			return new RegisterGuestResponse() { Result = ServerResult.SUCCESS, Token = token };
		}

		public LoginGuestResponse Handle(LoginGuestRequest r)
		{
			Account a = _server.Find(r.UId);
			if (a == null || a.Type != AccountType.GuestAccount)
			{
				return Fail<LoginGuestResponse>(ServerResult.INVALID_USERID);
			}
			if (a.Password != r.Password)
			{
				return Fail<LoginGuestResponse>(ServerResult.INVALID_PASSWORD);
			}
			return new LoginGuestResponse() { Result = ServerResult.SUCCESS, Token = _server.IssueToken(a), ServerTime = Now() };
		}

		public RegisterActualResponse Handle(RegisterActualRequest r)
		{
			ServerResult check = CheckUsername(r.Username);
			if (check == ServerResult.SUCCESS)
			{
				check = CheckPassword(r.Password);
			}
			if (check == ServerResult.SUCCESS && _server.FindByUsername(r.Username) != null)
			{
				check = ServerResult.DUPLICATE_USERNAME;
			}
			if (check == ServerResult.SUCCESS && !string.IsNullOrEmpty(r.Email))
			{
				check = !ValidEmail(r.Email) ? ServerResult.INVALID_EMAIL : EmailUsed(r.Email, null) ? ServerResult.DUPLICATE_EMAIL : ServerResult.SUCCESS;
			}
			if (check == ServerResult.SUCCESS && !string.IsNullOrEmpty(r.ReferralId) && Referrer(r.ReferralId) == null)
			{
				check = ServerResult.INVALID_REFERRAL_ID;
			}
			if (check != ServerResult.SUCCESS)
			{
				return Fail<RegisterActualResponse>(check);
			}
			Account a = _server.NewAccount(AccountType.ActualAccount, string.IsNullOrEmpty(r.Nickname) ? r.Username : r.Nickname);
			a.Username = r.Username;
			a.Password = r.Password;
			a.Email = r.Email ?? "";
			return new RegisterActualResponse() { Result = ServerResult.SUCCESS, Token = _server.IssueToken(a) };
		}

		public LoginActualResponse Handle(LoginActualRequest r)
		{
			Account a = _server.FindByUsername(r.Username);
			if (a == null || a.Password != r.Password)
			{
				return Fail<LoginActualResponse>(ServerResult.INVALID_USERNAME_OR_PASSWORD);
			}
			return new LoginActualResponse() { Result = ServerResult.SUCCESS, Token = _server.IssueToken(a), ServerTime = Now() };
		}

		public UpgradeGuestResponse Handle(UpgradeGuestRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<UpgradeGuestResponse>(ServerResult.INVALID_TOKEN);
			}
			if (a.Type != AccountType.GuestAccount)
			{
				return Fail<UpgradeGuestResponse>(ServerResult.INVALID_UPGRADE);
			}
			ServerResult check = CheckUsername(r.Username);
			if (check == ServerResult.SUCCESS)
			{
				check = CheckPassword(r.Password);
			}
			if (check == ServerResult.SUCCESS && _server.FindByUsername(r.Username) != null)
			{
				check = ServerResult.DUPLICATE_USERNAME;
			}
			if (check == ServerResult.SUCCESS && !string.IsNullOrEmpty(r.UserEmail))
			{
				check = !ValidEmail(r.UserEmail) ? ServerResult.INVALID_EMAIL : EmailUsed(r.UserEmail, a) ? ServerResult.DUPLICATE_EMAIL : ServerResult.SUCCESS;
			}
			if (check != ServerResult.SUCCESS)
			{
				return Fail<UpgradeGuestResponse>(check);
			}
			a.Type = AccountType.ActualAccount;
			a.Username = r.Username;
			a.Password = r.Password;
			a.Email = r.UserEmail ?? "";
			_server.Invalidate(a, UpdateDataType.USERINFO);
			return new UpgradeGuestResponse() { Result = ServerResult.SUCCESS };
		}

		private Account Referrer(string referralId)
		{
			long uid;
			return long.TryParse(referralId, out uid) ? _server.Find(uid) : _server.FindByUsername(referralId);
		}

		public AddReferralResponse Handle(AddReferralRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<AddReferralResponse>(ServerResult.INVALID_TOKEN);
			}
			Account referrer = Referrer(r.ReferralId);
			if (referrer == null || referrer == a)
			{
				return Fail<AddReferralResponse>(ServerResult.INVALID_REFERRAL_ID);
			}
			if (a.Mails.Any(m => m.StartsWith("referral:")))
			{
				return Fail<AddReferralResponse>(ServerResult.REFERRAL_ID_EXISTS);
			}
			a.Mails.Add("referral:" + referrer.UId);
			return new AddReferralResponse() { Result = ServerResult.SUCCESS };
		}

		#endregion

		#region External accounts

		private Account FindExternal(ExternalProvider provider, string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			return _server.Accounts.Values.FirstOrDefault(a => (provider == ExternalProvider.GToken ? a.GTokenId : a.FbUserId) == id);
		}

		public LoginExternalResponse Handle(LoginExternalRequest r)
		{
			Account a = FindExternal(r.ExternalProvider, r.UserId);
			if (a == null)
			{
				return Fail<LoginExternalResponse>(ServerResult.USER_IS_NOT_REGISTERED);
			}
			return new LoginExternalResponse() { Result = ServerResult.SUCCESS, Token = _server.IssueToken(a), ServerTime = Now() };
		}

		public RegisterExternalResponse Handle(RegisterExternalRequest r)
		{
			if (string.IsNullOrEmpty(r.UserId))
			{
				return Fail<RegisterExternalResponse>(ServerResult.INVALID_USERID);
			}
			if (FindExternal(r.ExternalProvider, r.UserId) != null)
			{
				return Fail<RegisterExternalResponse>(r.ExternalProvider == ExternalProvider.GToken ? ServerResult.GTOKEN_ID_EXISTS : ServerResult.DUPLICATE_FBUSER_ID);
			}
			Account a = _server.NewAccount(AccountType.ActualAccount, r.Nickname);
			if (r.ExternalProvider == ExternalProvider.GToken)
			{
				a.GTokenId = r.UserId;
			}
			else
			{
				a.FbUserId = r.UserId;
			}
			if (!string.IsNullOrEmpty(r.Email) && ValidEmail(r.Email) && !EmailUsed(r.Email, null))
			{
				a.Email = r.Email;
			}
			return new RegisterExternalResponse() { Result = ServerResult.SUCCESS, Token = _server.IssueToken(a), ServerTime = Now() };
		}

		/// <summary>GToken login registers the GToken id on first use.</summary>
		public GTokenLoginResponse Handle(GTokenLoginRequest r)
		{
			if (string.IsNullOrEmpty(r.GTokenId))
			{
				return Fail<GTokenLoginResponse>(ServerResult.INVALID_GTOKEN_ID);
			}
			Account a = FindExternal(ExternalProvider.GToken, r.GTokenId);
			if (a == null)
			{
				a = _server.NewAccount(AccountType.ActualAccount, r.Nickname);
				a.GTokenId = r.GTokenId;
				if (!string.IsNullOrEmpty(r.FbId) && FindExternal(ExternalProvider.Facebook, r.FbId) == null)
				{
					a.FbUserId = r.FbId;
				}
				if (!string.IsNullOrEmpty(r.Email) && ValidEmail(r.Email) && !EmailUsed(r.Email, null))
				{
					a.Email = r.Email;
				}
			}
			return new GTokenLoginResponse() { Result = ServerResult.SUCCESS, Token = _server.IssueToken(a), ServerTime = Now() };
		}

		public GTokenBindResponse Handle(GTokenBindRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<GTokenBindResponse>(ServerResult.INVALID_TOKEN);
			}
			if (string.IsNullOrEmpty(r.GTokenId))
			{
				return Fail<GTokenBindResponse>(ServerResult.INVALID_GTOKEN_ID);
			}
			Account other = FindExternal(ExternalProvider.GToken, r.GTokenId);
			if (other != null && other != a)
			{
				return Fail<GTokenBindResponse>(ServerResult.GTOKEN_ID_EXISTS);
			}
			a.GTokenId = r.GTokenId;
			_server.Invalidate(a, UpdateDataType.USERINFO);
			return new GTokenBindResponse() { Result = ServerResult.SUCCESS };
		}

		public BindExternalAccountResponse Handle(BindExternalAccountRequest r)
		{
			Account a = _server.Find(r.UId);
			if (a == null || string.IsNullOrEmpty(r.UserId))
			{
				return Fail<BindExternalAccountResponse>(ServerResult.INVALID_USERID);
			}
			Account other = FindExternal(r.ExternalProvider, r.UserId);
			if (other != null && other != a)
			{
				return Fail<BindExternalAccountResponse>(r.ExternalProvider == ExternalProvider.GToken ? ServerResult.GTOKEN_ID_EXISTS : ServerResult.DUPLICATE_FBUSER_ID);
			}
			if (r.ExternalProvider == ExternalProvider.GToken)
			{
				a.GTokenId = r.UserId;
			}
			else
			{
				a.FbUserId = r.UserId;
			}
			return new BindExternalAccountResponse() { Result = ServerResult.SUCCESS, UserInfo = _server.UserInfo(a) };
		}

		/// <summary>
		/// An account that has no other way in (no username) takes the Username and Password sent
		/// with the request, which become its actual login.
		/// </summary>
		public UnBindExternalAccountResponse Handle(UnBindExternalAccountRequest r)
		{
			Account a = _server.Find(r.UId);
			string bound = a == null ? null : r.ExternalProvider == ExternalProvider.GToken ? a.GTokenId : a.FbUserId;
			if (a == null || string.IsNullOrEmpty(bound) || (!string.IsNullOrEmpty(r.UserId) && r.UserId != bound))
			{
				return Fail<UnBindExternalAccountResponse>(ServerResult.INVALID_USERID);
			}
			if (string.IsNullOrEmpty(a.Username) && a.Type != AccountType.GuestAccount)
			{
				ServerResult check = CheckUsername(r.Username);
				if (check == ServerResult.SUCCESS)
				{
					check = CheckPassword(r.Password);
				}
				if (check == ServerResult.SUCCESS && _server.FindByUsername(r.Username) != null)
				{
					check = ServerResult.DUPLICATE_USERNAME;
				}
				if (check != ServerResult.SUCCESS)
				{
					return Fail<UnBindExternalAccountResponse>(check);
				}
				a.Username = r.Username;
				a.Password = r.Password;
			}
			if (r.ExternalProvider == ExternalProvider.GToken)
			{
				a.GTokenId = null;
			}
			else
			{
				a.FbUserId = null;
			}
			return new UnBindExternalAccountResponse() { Result = ServerResult.SUCCESS, UserInfo = _server.UserInfo(a) };
		}

		public GetUIdByFbIdResponse Handle(GetUIdByFbIdRequest r)
		{
			if (_server.FromToken(r.Token) == null)
			{
				return Fail<GetUIdByFbIdResponse>(ServerResult.INVALID_TOKEN);
			}
			Dictionary<string, long> found = new Dictionary<string, long>();
			foreach (string id in r.FbId ?? new string[0])
			{
				Account a = FindExternal(ExternalProvider.Facebook, id);
				if (a != null)
				{
					found[id] = a.UId;
				}
			}
			return new GetUIdByFbIdResponse() { Result = ServerResult.SUCCESS, UId = found };
		}

		#endregion

		#region Account data and settings

		public GetAccountInfoResponse Handle(GetAccountInfoRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<GetAccountInfoResponse>(ServerResult.INVALID_TOKEN);
			}
			return new GetAccountInfoResponse() { Result = ServerResult.SUCCESS, userInfo = _server.UserInfo(a) };
		}

		public GetProfileInfoResponse Handle(GetProfileInfoRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<GetProfileInfoResponse>(ServerResult.INVALID_TOKEN);
			}
			Account subject = r.UId != 0 ? _server.Find(r.UId) : a;
			if (subject == null)
			{
				return Fail<GetProfileInfoResponse>(ServerResult.INVALID_USERID);
			}
			List<ProfileInfo> list = new List<ProfileInfo>();
			foreach (long uid in r.UIdList ?? new List<long>())
			{
				Account other = _server.Find(uid);
				if (other != null)
				{
					list.Add(_server.Profile(other));
				}
			}
			return new GetProfileInfoResponse() { Result = ServerResult.SUCCESS, profileInfo = _server.Profile(subject), ProfileInfoList = list };
		}

		public GetUserIdByUsernameResponse Handle(GetUserIdByUsernameRequest r)
		{
			Account a = _server.FindByUsername(r.Username);
			return a == null ? Fail<GetUserIdByUsernameResponse>(ServerResult.INVALID_USERNAME)
				: new GetUserIdByUsernameResponse() { Result = ServerResult.SUCCESS, UId = a.UId, Username = a.Username };
		}

		public GetUserIdByBattleTagResponse Handle(GetUserIdByBattleTagRequest r)
		{
			Account a = _server.Accounts.Values.FirstOrDefault(x => string.Equals(x.Profile.BattleTag, r.BattleTag, StringComparison.OrdinalIgnoreCase));
			return a == null ? Fail<GetUserIdByBattleTagResponse>(ServerResult.INVALID_USERID)
				: new GetUserIdByBattleTagResponse() { Result = ServerResult.SUCCESS, UId = a.UId, BattleTag = a.Profile.BattleTag };
		}

		public SearchUserResponse Handle(SearchUserRequest r)
		{
			string key = (r.KeyWord ?? "").Trim();
			if (key.Length < 2 || !key.All(c => char.IsLetterOrDigit(c) || c == '#' || c == '_' || c == ' '))
			{
				return Fail<SearchUserResponse>(ServerResult.KEYWORD_IS_SPECIAL_OR_TOO_SHORT);
			}
			List<ProfileInfo> found = new List<ProfileInfo>();
			foreach (Account a in _server.Accounts.Values)
			{
				if (Contains(a.Profile.Nickname, key) || Contains(a.Profile.BattleTag, key) || Contains(a.Username, key) || a.UId.ToString() == key)
				{
					found.Add(_server.Profile(a));
				}
			}
			return new SearchUserResponse() { Result = ServerResult.SUCCESS, UserResults = found };
		}

		private static bool Contains(string text, string key)
		{
			return text != null && text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public ChangeNicknameResponse Handle(ChangeNicknameRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<ChangeNicknameResponse>(ServerResult.INVALID_TOKEN);
			}
			ServerResult result = _server.ChangeNickname(a, r.NewNickname);
			return new ChangeNicknameResponse() { Result = result };
		}

		public ChangeEmailResponse Handle(ChangeEmailRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<ChangeEmailResponse>(ServerResult.INVALID_TOKEN);
			}
			if (a.Type == AccountType.ActualAccount && a.Password != null && a.Password != r.Password)
			{
				return Fail<ChangeEmailResponse>(ServerResult.INVALID_PASSWORD);
			}
			if (!ValidEmail(r.NewEmail))
			{
				return Fail<ChangeEmailResponse>(ServerResult.INVALID_EMAIL);
			}
			if (string.Equals(a.Email, r.NewEmail, StringComparison.OrdinalIgnoreCase) || EmailUsed(r.NewEmail, a))
			{
				return Fail<ChangeEmailResponse>(ServerResult.DUPLICATE_EMAIL);
			}
			a.Email = r.NewEmail;
			a.EmailVerified = false;
			_server.Invalidate(a, UpdateDataType.USERINFO);
			return new ChangeEmailResponse() { Result = ServerResult.SUCCESS };
		}

		public ChangePasswordResponse Handle(ChangePasswordRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<ChangePasswordResponse>(ServerResult.INVALID_TOKEN);
			}
			if (a.Type != AccountType.ActualAccount || a.Username == null)
			{
				return Fail<ChangePasswordResponse>(ServerResult.INVALID_USERNAME);
			}
			if (a.Password != r.OldPassword)
			{
				return Fail<ChangePasswordResponse>(ServerResult.PASSWORD_DOES_NOT_MATCH);
			}
			if (r.NewPassword == r.OldPassword)
			{
				return Fail<ChangePasswordResponse>(ServerResult.INVALID_PASSWORD_SAME_OLD);
			}
			ServerResult check = CheckPassword(r.NewPassword);
			if (check != ServerResult.SUCCESS)
			{
				return Fail<ChangePasswordResponse>(check);
			}
			a.Password = r.NewPassword;
			return new ChangePasswordResponse() { Result = ServerResult.SUCCESS };
		}

		/// <summary>Records a reset mail holding a reset token, for SetNewPassword.</summary>
		public ResetPasswordResponse Handle(ResetPasswordRequest r)
		{
			Account a = _server.FindByUsername(r.Username)
				?? _server.Accounts.Values.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) && string.Equals(x.Email, r.Username, StringComparison.OrdinalIgnoreCase));
			if (a == null || a.Username == null)
			{
				return Fail<ResetPasswordResponse>(ServerResult.INVALID_USERNAME);
			}
			if (string.IsNullOrEmpty(a.Email))
			{
				return Fail<ResetPasswordResponse>(ServerResult.INVALID_EMAIL);
			}
			a.Mails.Add("reset:" + Code());
			Console.WriteLine("GameServer: password reset mail to " + a.Email + ": " + a.Mails[a.Mails.Count - 1]);
			return new ResetPasswordResponse() { Result = ServerResult.SUCCESS };
		}

		public SetNewPasswordResponse Handle(SetNewPasswordRequest r)
		{
			Account a = _server.Accounts.Values.FirstOrDefault(x => string.Equals(x.Email, r.Email, StringComparison.OrdinalIgnoreCase) && x.Mails.Contains("reset:" + r.ResetToken));
			if (a == null || string.IsNullOrEmpty(r.ResetToken))
			{
				return Fail<SetNewPasswordResponse>(ServerResult.INVALID_EMAIL_OR_RESETTOKEN);
			}
			if (r.NewPassword != r.VerifyPassword)
			{
				return Fail<SetNewPasswordResponse>(ServerResult.PASSWORD_DOES_NOT_MATCH);
			}
			ServerResult check = CheckPassword(r.NewPassword);
			if (check != ServerResult.SUCCESS)
			{
				return Fail<SetNewPasswordResponse>(check);
			}
			a.Password = r.NewPassword;
			a.Mails.Remove("reset:" + r.ResetToken);
			return new SetNewPasswordResponse() { Result = ServerResult.SUCCESS };
		}

		/// <summary>Records a verification mail holding a code, for VerifyEmail.</summary>
		public SendVerificationEmailResponse Handle(SendVerificationEmailRequest r)
		{
			Account a = _server.FromToken(r.Token);
			if (a == null)
			{
				return Fail<SendVerificationEmailResponse>(ServerResult.INVALID_TOKEN);
			}
			if (!ValidEmail(a.Email))
			{
				return Fail<SendVerificationEmailResponse>(ServerResult.INVALID_EMAIL);
			}
			a.Mails.Add("verify:" + Code());
			Console.WriteLine("GameServer: verification mail to " + a.Email + ": " + a.Mails[a.Mails.Count - 1]);
			return new SendVerificationEmailResponse() { Result = ServerResult.SUCCESS };
		}

		/// <summary>Token is the code of a verification mail.</summary>
		public VerifyEmailResponse Handle(VerifyEmailRequest r)
		{
			Account a = _server.Accounts.Values.FirstOrDefault(x => x.Mails.Contains("verify:" + r.Token));
			if (a == null || string.IsNullOrEmpty(r.Token))
			{
				return Fail<VerifyEmailResponse>(ServerResult.INVALID_TOKEN);
			}
			a.EmailVerified = true;
			_server.Invalidate(a, UpdateDataType.USERINFO);
			return new VerifyEmailResponse() { Result = ServerResult.SUCCESS };
		}

		public PingResponse Handle(PingRequest r)
		{
			return new PingResponse() { Result = ServerResult.SUCCESS };
		}

		/// <summary>The billing stand-in never buys, so no store receipt or PayPal order is known here.</summary>
		public IAPValidateReceiptResponse Handle(IAPValidatReceiptRequest r)
		{
			return Fail<IAPValidateReceiptResponse>(r.Platform == IAPPlatforms.PAYPAL ? ServerResult.INVALID_ORDERID : ServerResult.IAP_VALIDATION_FAILED);
		}

		#endregion

		#region Leaderboards

		public Lb.GetRankResponse Handle(Lb.GetRankRequest r)
		{
			Account a = _server.Find(r.UId);
			if (a == null)
			{
				return new Lb.GetRankResponse() { Result = ServerResult.INVALID_USERID };
			}
			return new Lb.GetRankResponse() { Result = ServerResult.SUCCESS, Rank = _server.Rank(a) };
		}

		public Lb.GetLeaderboardResponse Handle(Lb.GetLeaderboardRequest r)
		{
			List<LeaderboardEntry> entries = _server.Standings(r.LeaderboardType == (int)LeaderboardType.WORLD ? null : Server.ThisMonth());
			return new Lb.GetLeaderboardResponse() { Result = ServerResult.SUCCESS, Leaderboard = entries.Take(100).ToList() };
		}

		public Lb.GetLeaderboardHistoryResponse Handle(Lb.GetLeaderboardHistoryRequest r)
		{
			string month = string.Format("{0:0000}-{1:00}", r.Year, r.Month);
			return new Lb.GetLeaderboardHistoryResponse() { Result = ServerResult.SUCCESS, Leaderboard = _server.Standings(month).Take(100).ToList() };
		}

		public Lb.GetFriendsWorldRanksResponse Handle(Lb.GetFriendsWorldRanksRequest r)
		{
			Dictionary<long, LeaderboardEntry> ranks = new Dictionary<long, LeaderboardEntry>();
			foreach (LeaderboardEntry e in _server.Standings(null))
			{
				if (r.FriendList != null && r.FriendList.Contains(e.UId))
				{
					ranks[e.UId] = e;
				}
			}
			return new Lb.GetFriendsWorldRanksResponse() { Result = ServerResult.SUCCESS, RankList = ranks };
		}

		public Lb.GetBossLeaderboardResponse Handle(Lb.GetBossLeaderboardRequest r)
		{
			List<BossLeaderboardEntry> entries = new List<BossLeaderboardEntry>();
			Dictionary<long, BossScore> scores;
			if (_server.BossScores.TryGetValue(r.BossId, out scores))
			{
				foreach (BossScore s in scores.Values.OrderByDescending(x => x.Damage).ThenBy(x => x.Duration))
				{
					Account a = _server.Find(s.UId);
					entries.Add(new BossLeaderboardEntry() { Rank = entries.Count + 1, UId = s.UId, Name = a.Profile.Nickname, Damaged = s.Damage,
						Duration = s.Duration, TotalMatch = s.Matches, PortraitId = a.Profile.Portrait });
				}
			}
			return new Lb.GetBossLeaderboardResponse() { Result = ServerResult.SUCCESS, Leaderboard = entries };
		}

		private List<TeamLeaderboardEntry> TeamStandings()
		{
			List<TeamLeaderboardEntry> entries = new List<TeamLeaderboardEntry>();
			foreach (Team t in _server.Teams.Values.OrderByDescending(x => x.Info.NetWin).ThenByDescending(x => x.Info.Win).ThenBy(x => x.Info.ID))
			{
				Account leader = _server.Find(t.Info.LeaderID);
				entries.Add(new TeamLeaderboardEntry() { Rank = entries.Count + 1, ID = t.Info.ID, Name = t.Info.Name, LeaderID = t.Info.LeaderID,
					LeaderName = leader != null ? leader.Profile.Nickname : "", Logo = t.Info.Logo, Mode = t.Info.Mode, Level = 1,
					MemberCount = t.Info.MemCount, MaxMemCount = t.Info.MaxMemCount, Win = t.Info.Win, Lose = t.Info.Lose, NetWin = t.Info.NetWin });
			}
			return entries;
		}

		public Lb.GetTeamLeaderboardResponse Handle(Lb.GetTeamLeaderboardRequest r)
		{
			List<TeamLeaderboardEntry> entries = TeamStandings();
			return new Lb.GetTeamLeaderboardResponse() { Result = ServerResult.SUCCESS, Leaderboard = r.Limit > 0 ? entries.Take(r.Limit).ToList() : entries };
		}

		public Lb.GetTeamRankResponse Handle(Lb.GetTeamRankRequest r)
		{
			TeamLeaderboardEntry entry = TeamStandings().FirstOrDefault(e => e.ID == r.TeamID);
			return entry == null ? new Lb.GetTeamRankResponse() { Result = ServerResult.TEAM_DOEST_NOT_EXIST }
				: new Lb.GetTeamRankResponse() { Result = ServerResult.SUCCESS, rank = entry.Rank };
		}

		#endregion
	}
}
