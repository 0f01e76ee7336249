/*
 * Connects the game's authentication and social provider interfaces to Facebook sign-in, friend
 * lists and invites through one lazily created shared instance. Each public action (login, bind,
 * unbind, friend lookup, invite) follows the same chain. If FB is not initialized, FB.Init gets an
 * action-specific completion method. That method, or the initialized branch directly, calls
 * FB.Login with the permission list only when no session exists. The final callback builds a
 * result object or a friend id list and hands it on through an event or GameClientMgr. Results
 * reach callers only through events, so subscribers must be attached before an action starts.
 */
using UnityEngine;
using System.Collections.Generic;


using Facebook;
using Newtonsoft.Json.Linq;
using GoPlaySDK;

namespace PrileTia.Endgods.Net.External.FacebookExternal
{
    

    public class FacebookProvider : Authen.IAuthenProvider, Social.ISocialProvider
    {
        private static FacebookProvider _instance = null;
        /// <summary>
        /// Checked by LogOut; while it is false LogOut does nothing.
        /// </summary>
        public static bool initialized = false;

        public event Authen.OnLoggedInResult OnLoggedInResult;
        public event Social.OnUnBindAccountResult OnUnBindAccountResult;
        public event Social.OnBindAccountResult OnBindAccountResult;
        public event Social.OnUnBindAccount OnUnBindAccount;

        /// <summary>
        /// Comma-separated permission list passed to every FB.Login call and also appended to the
        /// '/me/permissions/' path in ExternalUnbind and BindFailed.
        /// </summary>
        private string _permission = "email,user_friends";

        /// <summary>
        /// Private so instances come only from Instance.
        /// </summary>
        private FacebookProvider()
        {
            
        }

        

        /// <summary>
        /// Token and ID are read from FB on each access, so they follow whatever session is current
        /// rather than a value cached here.
        /// </summary>
        public static string Token
        {
            get { return FB.AccessToken;}
        }

        public static string ID
        {
            get { return FB.UserId; }
        }

        public static FacebookProvider Instance
        {
            get
            {
                // Creates the single shared instance on first access; later calls return the same
                // object.
                if (_instance == null)
                {
					Debug.Log("No FB Instance available");
                    _instance = new FacebookProvider();
                }

                return _instance;
            }
        }

        public void Login(Authen.IAuthenData data)
        {
            // When initialization already happened, skip straight to the login step that FB.Init
            // would otherwise call back into.
            if (FB.IsInitialized)
            {
                OnInitCompleted();
            }
            else
            {
                Debug.Log("FB Init");
                FB.Init(OnInitCompleted, null);
            }
        }

        private void OnInitCompleted()
        {
            Debug.Log("FB Init done");
            // An existing session is reused: LoginCallback is called directly with a null result
            // instead of starting a new login.
            if (!FB.IsLoggedIn)
            {
                FB.Login(_permission, LoginCallback);
            } else {
                LoginCallback(null);
            }
        }

        private void LoginCallback(FBResult fbResult)
        {
            // The result starts out unfilled; only the success branch sets the user id, provider
            // type, token and expiry fields.
            Authen.IAuthenResult result = new Authen.FacebookAuthen.FacebookAuthenResult();


            Debug.Log("FB Logn callback");

            // fbResult is null on the reused-session path, so it is only logged when present.
            if (fbResult != null)
            {
                Debug.Log(fbResult.Error + " : " + fbResult.Text);
            }

            // Success is decided by FB.IsLoggedIn after the attempt, not by fbResult, which covers
            // both the fresh-login and reused-session paths.
            if (FB.IsLoggedIn)
            {
                result.Result = global::PrileTia.Endgods.Net.External.Authen.LoginResult.SUCCESS;
                result.UserId = FB.UserId;
                result.ProviderType = global::PrileTia.Endgods.Net.Web.Enum.ExternalProvider.FACEBOOK;
                result.AccessToken = FB.AccessToken;
                result.AccessTokenExpireDate = FB.AccessTokenExpiresAt;
                Debug.Log("FB Logged in");
                Debug.Log("FB ID " + FB.UserId);
            }
            else
            {
                result.Result = global::PrileTia.Endgods.Net.External.Authen.LoginResult.FAIL;
                Debug.Log("User cancelled login");                
            }

            // The event is raised only if someone subscribed; without a subscriber the result is
            // dropped.
            if (OnLoggedInResult != null)
            {
                OnLoggedInResult.Invoke(result);
            }
        }

        public void LogOut(Authen.IAuthenData data)
        {
            if ( !initialized ) return;
            
            
            FB.Logout();
        }

        /// <summary>
        /// Same init-then-login chain as Login, but it ends in BindingCallBack, which raises
        /// OnBindAccountResult with BindSuccess or BindFailed.
        /// </summary>
        public void BindingAccount(PrileTia.Endgods.Net.External.Social.ISocialData data)
        {
            if (FB.IsInitialized)
            {
                if (!FB.IsLoggedIn)
                {
                    FB.Login(_permission, BindingCallBack);
                }
                else
                {
                    BindingCallBack(null);
                }
            }
            else
            {
                Debug.Log("FB Init");
                FB.Init(OnInitBindingCompleted, null);
            }
        }

        /// <summary>
        /// Runs the same login-or-reuse step as BindingAccount's initialized branch.
        /// </summary>
        private void OnInitBindingCompleted()
        {
            Debug.Log("FB Init done");
            if (!FB.IsLoggedIn)
            {
                FB.Login(_permission, BindingCallBack);
            }
            else
            {
                BindingCallBack(null);
            }
        }

        /// <summary>
        /// The result carries the user id and access token so BindSocialOperation can send them to
        /// the server for binding.
        /// </summary>
        private void BindingCallBack(FBResult fbResult)
        {
            Social.FacebookSocial.FacebookSocialResult result = new Social.FacebookSocial.FacebookSocialResult();

            if (FB.IsLoggedIn)
            {
                result.Result = Social.SocialResult.BindSuccess;
                result.UserId = FB.UserId;
                result.AccessToken = FB.AccessToken;

                Debug.Log("FB ID " + FB.UserId);
            }
            else
            {
                result.Result = Social.SocialResult.BindFailed;
                Debug.Log("User cancelled login");
            }

            if (OnBindAccountResult != null)
            {
                OnBindAccountResult(result);
            }
        }

        /// <summary>
        /// Uses the same chain as binding, but its outcome is raised on OnUnBindAccount, not on
        /// OnUnBindAccountResult, which only ExternalUnbind's chain raises.
        /// </summary>
        public void UnBindingAccount(PrileTia.Endgods.Net.External.Social.ISocialData data)
        {
            if (FB.IsInitialized)
            {
                if (!FB.IsLoggedIn)
                {
                    FB.Login(_permission, UnBindingCallBack);
                }
                else
                {
                    UnBindingCallBack(null);
                }
            }
            else
            {
                Debug.Log("FB Init");
                FB.Init(OnInitUnBindingCompleted, null);
            }
        }

        private void OnInitUnBindingCompleted()
        {
            Debug.Log("FB Init done");
            if (!FB.IsLoggedIn)
            {
                FB.Login(_permission, UnBindingCallBack);
            }
            else
            {
                UnBindingCallBack(null);
            }
        }

        /// <summary>
        /// Mirrors BindingCallBack but reports UnBindSuccess or UnBindFailed; success here only
        /// reflects that FB.IsLoggedIn is true after the login step.
        /// </summary>
        private void UnBindingCallBack(FBResult fbResult)
        {
            Social.FacebookSocial.FacebookSocialResult result = new Social.FacebookSocial.FacebookSocialResult();

            if (FB.IsLoggedIn)
            {
                result.Result = Social.SocialResult.UnBindSuccess;
                result.UserId = FB.UserId;
                result.AccessToken = FB.AccessToken;

                Debug.Log("FB ID " + FB.UserId);
            }
            else
            {
                result.Result = Social.SocialResult.UnBindFailed;
                Debug.Log("User cancelled login");
            }

            if (OnUnBindAccount != null)
            {
                OnUnBindAccount(result);
            }                                   
        }

        /// <summary>
        /// Runs only with an active login. GoPlaySdk's UnBindOAuth gets the current token first.
        /// Two DELETE calls then run in sequence, on the permission path and then on
        /// '/me/permissions'. Finally OnDeauthorizeApp reports success and logs out. Without a
        /// login nothing happens and no event is raised.
        /// </summary>
        public void ExternalUnbind()
        {
            if (FB.IsLoggedIn)
            {
                GoPlaySdk.Instance.UnBindOAuth(FB.AccessToken);
                FB.API("/me/permissions/" + _permission, HttpMethod.DELETE, OnRevokePermission);
            }
        }

        private void OnRevokePermission(FBResult fbresult)
        {
            FB.API("/me/permissions", HttpMethod.DELETE, OnDeauthorizeApp);
        }
        
        /// <summary>
        /// Reports UnBindSuccess without inspecting fbresult, then logs out; logout comes last so
        /// the earlier DELETE calls ran while the session was still active.
        /// </summary>
        private void OnDeauthorizeApp(FBResult fbresult)
        {
            Social.FacebookSocial.FacebookSocialResult result = new Social.FacebookSocial.FacebookSocialResult();
            result.Result = Social.SocialResult.UnBindSuccess;       
            OnUnBindAccountResult(result);
            FB.Logout(); 
        }

        /// <summary>
        /// Runs the same two-step DELETE chain as ExternalUnbind followed by logout, but raises no
        /// event; nothing happens when not logged in.
        /// </summary>
        public void BindFailed()
        {
            Debug.Log("BindFailed");
            if (FB.IsLoggedIn)
            {
                FB.API("/me/permissions/" + _permission, HttpMethod.DELETE, OnRevokePermission_BindFailed);
            }
        }

        private void OnRevokePermission_BindFailed(FBResult fbresult)
        {
            FB.API("/me/permissions", HttpMethod.DELETE, OnDeauthorizeApp_BindFailed);
        }

        private void OnDeauthorizeApp_BindFailed(FBResult fbresult)
        {
            FB.Logout();
        }


        /// <summary>
        /// Requests '/me/friends' without init or login checks and passes the collected ids to
        /// GameClientMgr.GetFbFriends with true and no callback.
        /// </summary>
        public void GetFriends()
        {
            string url = "/me/friends";
            
            FB.API(url, HttpMethod.GET, _getFriendsCallback);
        }

        private void _getFriendsCallback(FBResult result)
        {
            // Deserializing into a Hashtable leaves nested JSON values as Json.NET tokens, which
            // is why 'data' is read back with 'as JArray'; a missing or non-array 'data' yields an
            // empty id list.
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Hashtable>(result.Text);

            List<string> facebookIds = new List<string>();

            if (response.ContainsKey("data"))
            {
                JArray jsonArray = response["data"] as JArray;

                if (jsonArray != null)
                {

                    for (int i = 0; i < jsonArray.Count; ++i)
                    {
                        JToken token = jsonArray[i];

                        // Entries without a non-empty 'id' are skipped.
                        if (token != null && !string.IsNullOrEmpty(token.Value<string>("id")))
                        {
                            facebookIds.Add(token.Value<string>("id"));
                        }
                    }
                }
            }

            GameClientMgr.GetFbFriends(facebookIds.ToArray(), true, null, null);
        }
        
        #region Get Fb Friends in Endgods
        /// <summary>
        /// Same init-then-login chain as Login, ending in a friends request that also asks for name
        /// and picture, which FliterEndgodsFriends reads later.
        /// </summary>
        public void GetFbFriendsInEndgods()
        {
            if (FB.IsInitialized)
            {
                if (!FB.IsLoggedIn)
                {
                    FB.Login(_permission, OnGetFbFriendsInEndgodsCallback);
                }
                else
                {
                    OnGetFbFriendsInEndgodsCallback(null);
                }
            }
            else
            {
                Debug.Log("FB Init");
                FB.Init(OnInitGetFbFriendsInEndgodsCompleted, null);
            }
        }

        /// <summary>
        /// The login result is not checked; the friends request is always issued, and errors are
        /// handled in _getFbFriendsInEndgodsCallback.
        /// </summary>
        private void OnGetFbFriendsInEndgodsCallback(FBResult result)
        {
            string url = "/me/friends?fields=id,name,picture";
            
            FB.API(url, HttpMethod.GET, _getFbFriendsInEndgodsCallback);
        }

        private void OnInitGetFbFriendsInEndgodsCompleted()
        {
            if (!FB.IsLoggedIn)
            {
                FB.Login(_permission, OnGetFbFriendsInEndgodsCallback);
            }
            else
            {
                OnGetFbFriendsInEndgodsCallback(null);
            }
        }

        private void _getFbFriendsInEndgodsCallback(FBResult result)
        {
            // On an API error the method returns without invoking OnFbFriendsInEndgodsCallback.
            if (!string.IsNullOrEmpty(result.Error))
            {
                return;
            }
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Hashtable>(result.Text);

            if (response.ContainsKey("data"))
            {
                JArray jsonArray = response["data"] as JArray;

                if (jsonArray != null)
                {
                    List<string> fbFriends = new List<string>();
                    for (int i = 0; i < jsonArray.Count; ++i)
                    {
                        JToken token = jsonArray[i];
                        if (token != null && !string.IsNullOrEmpty(token.Value<string>("id")))
                        {
                            fbFriends.Add(token.Value<string>("id"));
                        }
                    }
                    if (fbFriends.Count < 0)
                    {
                        if (GameClientMgr.serverMgr.OnFbFriendsInEndgodsCallback != null)
                            GameClientMgr.serverMgr.OnFbFriendsInEndgodsCallback(PrileTia.Endgods.Net.Result.ServerResult.FAIL, null);
                    }
                    else
                    {
                        // The parsed response is passed along with the ids. FliterEndgodsFriends
                        // expects it back as parm so it can rebuild rows with names and pictures,
                        // and expects obj to be a Dictionary from Facebook id to game UId.
                        GameClientMgr.GetFbFriends(fbFriends.ToArray(), false, FliterEndgodsFriends, response);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the friend list into DATASET rows for friends that are not already in the friend
        /// list or the pending adds.
        /// </summary>
        public void FliterEndgodsFriends(global::PrileTia.Endgods.Net.Result.ServerResult result, object obj, object parm = null)
        {
            if (result == global::PrileTia.Endgods.Net.Result.ServerResult.OK)
            {
                if (parm != null && obj != null)
                {
                    var response = parm as System.Collections.Hashtable;

                    List<DATASET> endGodsFbFriends = new List<DATASET>();
                    Dictionary<string, long> fbUids = obj as Dictionary<string, long>;


                    if (response.ContainsKey("data"))
                    {
                        JArray jsonArray = response["data"] as JArray;

                        if (jsonArray != null)
                        {
                            for (int i = 0; i < jsonArray.Count; ++i)
                            {
                                JToken token = jsonArray[i];

                                if (token != null)
                                {
                                    DATASET inputRow = new DATASET();
                                    string fbId = token.Value<string>("id");
                                    if (!string.IsNullOrEmpty(fbId))
                                    {
                                        // Ids missing from fbUids keep UId 0. Example: with fbUids
                                        // {"a": 42}, friend "a" is dropped if 42 is in
                                        // GetFriendList or GetPendingFriendAdd, while "b" gets UId
                                        // 0 and is kept unless 0 is a key there.
                                        long UId = 0L;
                                        if (fbUids.ContainsKey(fbId))
                                        {
                                            UId = fbUids[fbId];
                                        }
                                        if (GameClientMgr.GetFriendList().ContainsKey(UId) || GameClientMgr.GetPendingFriendAdd().ContainsKey(UId) ) continue;

                                        inputRow.Add("fbid", fbId);
                                        inputRow.Add("UID", UId);
                                        if (!string.IsNullOrEmpty(token.Value<string>("name")))
                                        {
                                            inputRow.Add("nickname", token.Value<string>("name"));
                                        }
                                        // The url is read from picture.data.url, the nested shape
                                        // returned for the requested picture field.
                                        if (token.Value<JToken>("picture") != null)
                                        {
                                            JToken picture = token.Value<JToken>("picture");
                                            JToken pictureData = picture["data"];
                                            if (!string.IsNullOrEmpty(pictureData.Value<string>("url")))
                                            {
                                                inputRow.Add("url", pictureData.Value<string>("url"));
                                            }
                                        }
                                        endGodsFbFriends.Add(inputRow);
                                    }
                                }
                            }
                        }
                    }
                    // The rows go under the single key 'list'.
                    DATASET dataParams = new DATASET();
                    dataParams.Add("list", endGodsFbFriends);

                    // The success callback fires only when at least one row survives; an empty
                    // filtered list raises no callback at all.
                    if (endGodsFbFriends.Count > 0 && GameClientMgr.serverMgr.OnFbFriendsInEndgodsCallback != null)
                        GameClientMgr.serverMgr.OnFbFriendsInEndgodsCallback(PrileTia.Endgods.Net.Result.ServerResult.OK, dataParams);
                }
            }
            else
            {
                // Any non-OK result from the lookup is reported as FAIL with no data.
                if (GameClientMgr.serverMgr.OnFbFriendsInEndgodsCallback != null)
                    GameClientMgr.serverMgr.OnFbFriendsInEndgodsCallback(PrileTia.Endgods.Net.Result.ServerResult.FAIL, null);

            }
        }
        #endregion

        #region Invite Friends

        /// <summary>
        /// Same init-then-login chain as Login, ending in FB.AppRequest.
        /// </summary>
        public void Invite()
        {
            if (FB.IsInitialized)
            {
                if (!FB.IsLoggedIn)
                {
                    FB.Login(_permission, OnInviteCallback);
                }
                else
                {
                    OnInviteCallback(null);
                }
            }
            else
            {
                Debug.Log("FB Init");
                FB.Init(OnInitInviteCompleted, null);
            }
        }

        private void OnInitInviteCompleted()
        {
            if (!FB.IsLoggedIn)
            {
                FB.Login(_permission, OnInviteCallback);
            }
            else
            {
                OnInviteCallback(null);
            }
        }

        private void OnInviteCallback(FBResult result)
        {
            // The string for MSGID_INVITE_TITLE, looked up through LanguageManager, fills both
            // text arguments; the remaining arguments are null or empty.
            FB.AppRequest(
                LanguageManager.GetString(MSGID_INVITE_TITLE, null),
                null,
                null,
                null,
                null,
                string.Empty,
                LanguageManager.GetString(MSGID_INVITE_TITLE, null),
                _getInvitableFriendsCallback);
        }
        /// <summary>
        /// Message ids for LanguageManager lookups; being public fields, they can be changed on the
        /// instance before Invite.
        /// </summary>
        public int MSGID_INVITE_TITLE = 500;
        public int MSGID_INVITE_MSG = 501;

        private void _getInvitableFriendsCallback(FBResult result)
        {
            Debug.LogWarning("_getInvitableFriendsCallback " + result.Text);
            if (result != null)
            {
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Hashtable>(result.Text);

                // The reply text is only inspected for a 'cancelled' or 'request' key, and either
                // case is just logged.
                if (response.ContainsKey("cancelled"))
                {
                    Debug.LogWarning("Invite cancelled " + result.Text);
                }
                else if (response.ContainsKey("request"))
                {
                    Debug.LogWarning("Invite sent " + result.Text);
                }
            }
        }
        #endregion
    }
}
