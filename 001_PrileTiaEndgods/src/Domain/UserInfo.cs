using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A player's account: its id and kind, the e-mail and the linked external ids (empty when
    /// not linked).
    /// </summary>
    public class UserInfo
    {
        public long UId { get; set; }
        public AccountType AccountType { get; set; }
        public string Email { get; set; }
        public bool EmailVerified { get; set; }
        public string FbUserId { get; set; }
        public string GTokenId { get; set; }
    }
}
