/*
 * Plain data carriers for social binding: FacebookSocialResult holds the outcome, user id and
 * access token that FacebookProvider fills in before raising its bind and unbind events.
 */
namespace PrileTia.Endgods.Net.External.Social.FacebookSocial
{
    public class FacebookSocialData : ISocialData
    {
    }

    public class FacebookSocialResult : ISocialResult
    {
        public FacebookSocialResult() { }

        public SocialResult Result
        {
            get;
            set;
        }

        public string UserId
        {
            get;
            set;
        }

        public string AccessToken
        {
            get;
            set;
        }
    }
}
