/*
 * Logs in through an external authentication provider. Facebook results go through a GoPlay SDK
 * login and then LoginGTokenOperation; other providers post a LoginExternalRequest to the web
 * client and continue with LoginCommonOperation. If the GoPlay login does not succeed, the code
 * falls back to a LoginExternalRequest built from the Facebook SDK's user id and token. A provider
 * failure logs the provider out and reports FacebokLoginFailure, and a failed web login also logs
 * out and reports the server's result. Provider and Data must both be set before Request.
 */
using System;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.External.Authen;
using PrileTia.Endgods.Net.Leaderboard.Dto;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util;
using Matrix;
using Matrix.Extensions;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.XHtmlIM;
using Matrix.Xmpp.PrivateStorage;
using Matrix.Xmpp.InstantMessaging;
using Matrix.Xmpp.DiscoNoSql;
using Matrix.Xmpp.MucNoSql;
using Facebook.MiniJSON;
using GoPlaySDK;
using LoginResult = GoPlaySDK.LoginResult;

namespace PrileTia.Endgods.Net.Operation
{
	public class LoginExternalOperation : BaseOperation
	{
		public LoginExternalOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// Must be set before Request; its OnLoggedInResult event drives the next step.
		/// </summary>
		public IAuthenProvider Provider { get; set; }
		public IAuthenData Data { get; set; }
		public override void Request ()
		{
			UnityEngine.Debug.LogWarning ("LoginExternalOperation::Request");
			Provider.OnLoggedInResult += LoggedInResult;
			Provider.Login (Data);
		}
		
		public void LoggedInResult (IAuthenResult result)
		{
			UnityEngine.Debug.LogWarning ("LoginExternalOperation::LoggedInResult");
			
			// Detached before branching, so a later provider result is not handled twice.
			Provider.OnLoggedInResult -= LoggedInResult;
			if (result.Result == AuthenResult.Success) {
				
				if(result.ProviderType == ExternalProvider.Facebook){
					// get fb request from GOPLAY because FB data is not initialised at this point
					
					global::GoPlaySDK.Singleton<global::GoPlaySDK.GoPlaySdk>.Instance.OnLogin += this._onGtokenLogin;
					
					// THIS IS JUST VALIDATION; we still need this step
					global::GoPlaySDK.Singleton<global::GoPlaySDK.GoPlaySdk>.Instance.Login(global::GoPlaySDK.SocialPlatforms.FaceBook,result.AccessToken);
				} 
				else {
					LoginExternalRequest request = new LoginExternalRequest ();
					request.UserId = result.UserId;
					request.AccessToken = result.AccessToken;
					request.ExternalProvider = result.ProviderType;
					request.Platform = RuntimePlatform.Android;
					Manager.WebClient.QueueRequest<LoginExternalRequest, LoginExternalResponse> ("LoginExternalRequest", request, LoginAccountResult, ErrorCallback);
				}
			} else {
				Provider.LogOut();
				// This result value is used whatever the provider type.
				Response (ServerResult.FacebokLoginFailure);
			}
		}
		
		/// <summary>
		/// Handles the GoPlay login result. The as-cast means a result of any other type takes the
		/// fallback branch, just as a failed login does.
		/// </summary>
		void _onGtokenLogin(IResult callback){
			
			GoPlaySDK.Singleton<GoPlaySdk>.Instance.OnLogin -= this._onGtokenLogin;
			
			LoginResult loginResult = callback as LoginResult;
			if (loginResult != null && loginResult.Succeeded)
			{
				UnityEngine.Debug.Log("GTOKEN LOGIN BY FB SUCCESS : "+ loginResult.Profile.UserName +" : "+ loginResult.Profile.Id);
				
				LoginGTokenOperation op = new LoginGTokenOperation (Manager);
				op.Callback += LoginGTokenAccountResult;
				// The username is left null; GoPlay supplies email, GToken id and nickname, while
				// the Facebook id comes from the Facebook SDK.
				op.Username = null;
				op.Email = loginResult.Profile.Email;
				op.FbId = FB.UserId;
				op.GTokenId = loginResult.Profile.Id.ToString();
				op.Nickname = loginResult.Profile.NickName;
				op.Request ();	
			} else {
					
				// Fallback path: only UserId and AccessToken are set on this request, and it goes
				// through the same LoginAccountResult as the non-Facebook path.
				LoginExternalRequest request = new LoginExternalRequest ();
				request.UserId = FB.UserId;
				request.AccessToken = FB.AccessToken;
				Manager.WebClient.QueueRequest<LoginExternalRequest, LoginExternalResponse> ("LoginExternalRequest", request, LoginAccountResult, ErrorCallback);
			}
		}
		
		
		public void LoginAccountResult (GenericWebResponse response)
		{
			LoginExternalResponse r = response.Object as LoginExternalResponse;
			UnityEngine.Debug.LogWarning ("LoginExternalOperation::LoginAccountResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				TokenData td = TokenData.DecodeToken (r.Token);
				Manager.ServerTime.SetServerTime (r.ServerTime.FromIso8601String ());
				Manager.Token = r.Token;
				Manager.UId = td.UId;
				// Unlike the other login paths, this one also records Facebook info on the manager
				// before the common stage.
				Manager.SetFacebookInfo ();
				
				LoginCommonOperation op = new LoginCommonOperation (Manager);
				op.Callback += LoginCommonResult;
				op.Request ();
			} else {
				Provider.LogOut();
				Response (r.Result);
			}
		}
		
		/// <summary>
		/// LoginGTokenOperation runs the common stage itself, so here the code only records
		/// Facebook info, whatever the result, and reports the outcome.
		/// </summary>
		void LoginGTokenAccountResult (ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginGTokenAccountResult;
			Manager.SetFacebookInfo ();
			Response (result);
		}
		
		void LoginCommonResult (ServerResult result, object param)
		{
			UnityEngine.Debug.LogWarning ("LoginExternalOperation::LoginCommonResult");
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginCommonResult;
			Response (result);
		}
	}
}
