/*
 * Request and response bodies for the web account service: logins and registrations (actual,
 * guest, external, GToken), external account binding, profile and id lookups, password, nickname
 * and email changes, email verification, user search, ping, referrals and in-app receipt
 * validation. Each request derives from BaseRequest and each response from BaseResponse, and all
 * data sits in public fields rather than properties. The login and registration responses hand
 * back a Token string, the logins also a ServerTime, and many other requests carry a Token field
 * next to their own data. Enum fields select the RuntimePlatform, the ExternalProvider or the
 * IAPPlatforms store.
 */
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.IAP;
using PrileTia.Endgods.Net.Web.Enum;
using System.Collections.Generic;

namespace PrileTia.Endgods.Net.Web.Dto
{
    /// <summary>
    /// Username and password login; the matching response returns a Token and a ServerTime string.
    /// </summary>
    public class LoginActualRequest : BaseRequest
    {
        public string Username;
        public string Password;
        public RuntimePlatform Platform;
    }

    public class LoginActualResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
    }

    /// <summary>
    /// Guest login names the account by its numeric UId instead of a username, still paired with a
    /// password.
    /// </summary>
    public class LoginGuestRequest : BaseRequest
    {
        public long UId;
        public string Password;
        public RuntimePlatform Platform;
    }

    public class LoginGuestResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
    }

    /// <summary>
    /// Carries the provider's UserId and AccessToken, with ExternalProvider saying which provider
    /// they belong to, along with Username and Password fields.
    /// </summary>
    public class LoginExternalRequest : BaseRequest
    {
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
        public string Username;
        public string Password;
        public RuntimePlatform Platform;
    }

    public class LoginExternalResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
    }

    /// <summary>
    /// Binding and unbinding both give the local account as UId and the external one as UserId,
    /// AccessToken and ExternalProvider. Unbinding also carries Username and Password, and both
    /// responses return a UserInfo.
    /// </summary>
    public class BindExternalAccountRequest : BaseRequest
    {
        public long UId;
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
    }

    public class BindExternalAccountResponse : BaseResponse
    {
        public UserInfo UserInfo;
    }

    public class UnBindExternalAccountRequest : BaseRequest
    {
        public long UId;
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
        public string Username;
        public string Password;
    }

    public class UnBindExternalAccountResponse : BaseResponse
    {
        public UserInfo UserInfo;
    }

    /// <summary>
    /// Full registration gets back only a Token, without the ServerTime that the login responses
    /// include.
    /// </summary>
    public class RegisterActualRequest : BaseRequest
    {
        public string Username;
        public string Password;
        public string ReferralId;
        public string Nickname;
        public string Email;
        public RuntimePlatform Platform;
    }

    /// <summary>
    /// 注册返回值
    /// </summary>
    public class RegisterActualResponse : BaseResponse
    {
        public string Token;
    }

    /// <summary>
    /// Guest registration sends only Nickname and Platform and gets a Token back.
    /// </summary>
    public class RegisterGuestRequest : BaseRequest
    {
        public string Nickname;
        public RuntimePlatform Platform;
    }

    public class RegisterGuestResponse : BaseResponse
    {
        public string Token;
    }

    /// <summary>
    /// The guest is given by its Token here, not by UId, and the email field is named UserEmail
    /// rather than Email.
    /// </summary>
    public class UpgradeGuestRequest : BaseRequest
    {
        public string Username;
        public string Password;
        public string ReferralId;
        public string UserEmail;
        public string Token;
    }

    public class UpgradeGuestResponse : BaseResponse
    {
    }


    public class GetAccountInfoRequest : BaseRequest
    {
        public long UId;
        public string Token;
    }

    public class GetAccountInfoResponse : BaseResponse
    {
        public UserInfo userInfo;
    }

    /// <summary>
    /// Has fields for a single UId and for a UIdList, matched in the response by profileInfo and
    /// ProfileInfoList.
    /// </summary>
    public class GetProfileInfoRequest : BaseRequest
    {
        public long UId;

        public List<long> UIdList;

        public string Token;
    }

    public class GetProfileInfoResponse : BaseResponse
    {
        public ProfileInfo profileInfo;

        public List<ProfileInfo> ProfileInfoList;
    }

    /// <summary>
    /// The response carries the UId together with the Username it was looked up by, just as the
    /// battle-tag lookup below returns its BattleTag.
    /// </summary>
    public class GetUserIdByUsernameRequest : BaseRequest
    {
        public string Username;
        public string Token;
    }

    public class GetUserIdByUsernameResponse : BaseResponse
    {
        public long UId;
        public string Username;
    }

    public class GetUserIdByBattleTagRequest : BaseRequest
    {
        public string BattleTag;
        public string Token;
    }

    public class GetUserIdByBattleTagResponse : BaseResponse
    {
        public long UId;
        public string BattleTag;
    }

    public class ChangePasswordRequest : BaseRequest
    {
        public string NewPassword;
        public string Token;
        public string OldPassword;
    }

    public class ChangePasswordResponse : BaseResponse
    {
    }

    public class ResetPasswordRequest : BaseRequest
    {
        public string Username;
    }

    public class ResetPasswordResponse : BaseResponse
    {
    }

    /// <summary>
    /// Carries a ResetToken and an Email instead of a session Token, with NewPassword and
    /// VerifyPassword as two separate fields. ResetPasswordRequest above sends only a Username.
    /// </summary>
    public class SetNewPasswordRequest : BaseRequest
    {
        public string NewPassword;
        public string VerifyPassword;
        public string Email;
        public string ResetToken;
    }

    public class SetNewPasswordResponse : BaseResponse
    {
    }

    public class VerifyEmailRequest : BaseRequest
    {
        public string Token;
    }

    public class VerifyEmailResponse : BaseResponse
    {
    }

    public class SendVerificationEmailRequest : BaseRequest
    {
        public string Token;
    }

    public class SendVerificationEmailResponse : BaseResponse
    {
    }

    public class SearchUserRequest : BaseRequest
    {
        public string KeyWord;
    }

    public class SearchUserResponse : BaseResponse
    {
        public List<ProfileInfo> UserResults;
    }

    public class PingRequest : BaseRequest
    {
    }

    public class PingResponse : BaseResponse
    {
    }

    public class ChangeNicknameRequest : BaseRequest
    {
        public string NewNickname;
        public string Token;
    }

    public class ChangeNicknameResponse : BaseResponse
    {
    }

    /// <summary>
    /// Along with the Token, changing the email also sends Username and Password.
    /// </summary>
    public class ChangeEmailRequest : BaseRequest
    {
        public string NewEmail;
        public string Username;
        public string Token;
        public string Password;
    }

    public class ChangeEmailResponse : BaseResponse
    {
    }

    /// <summary>
    /// Receipt validation sends no Token. The buyer is given as BuyerId, with OrderNo, the Receipt
    /// string, ProductId and the IAPPlatforms store.
    /// </summary>
    public class IAPValidatReceiptRequest : BaseRequest
    {
        public long BuyerId;
        public long OrderNo;
        public string Receipt;
        public string ProductId;
        public IAPPlatforms Platform;
    }

    public class IAPValidateReceiptResponse : BaseResponse
    {
    }

    public class AddReferralRequest : BaseRequest
    {
        public string Token;
        public string ReferralId;
    }

    public class AddReferralResponse : BaseResponse
    {
    }

    /// <summary>
    /// Sends an array of FbId strings and gets back a dictionary keyed by FbId string with long UId
    /// values. The field is named UId although it holds the whole map.
    /// </summary>
    public class GetUIdByFbIdRequest : BaseRequest
    {
        public string Token;
        public string[] FbId;
    }

    public class GetUIdByFbIdResponse : BaseResponse
    {
        public Dictionary<string, long> UId;
    }

	/// <summary>
	/// Carries provider credentials together with Username, Password, Email, Nickname, Gender as a
	/// string, Referral, IP and Platform. Its response has the same ServerTime and Token pair as
	/// the logins.
	/// </summary>
	public class RegisterExternalRequest : BaseRequest
    {
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
        public string Username;
        public string Password;
        public string Email;
        public string Nickname;
        public string Gender;
        public string Referral;
        public string IP;
        public RuntimePlatform Platform;
    }

    public class RegisterExternalResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
    }

    /// <summary>
    /// GToken login sends a GTokenId with an FbId and profile fields, while GTokenBindRequest below
    /// pairs a GTokenId with an existing Token.
    /// </summary>
    public class GTokenLoginRequest : BaseRequest
    {
        public string GTokenId;
        public string FbId;
        public string Username;
        public string Nickname;
        public string Email;
        public RuntimePlatform Platform;
    }

    public class GTokenLoginResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
    }

    public class GTokenBindRequest : BaseRequest
    {
        public string GTokenId;
        public string Token;
    }

    public class GTokenBindResponse : BaseResponse
    {
    }
}
