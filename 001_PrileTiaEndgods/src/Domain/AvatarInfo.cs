using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// Information about a single avatar.
    /// </summary>
    public class AvatarInfo
    {
        /// <summary>
        /// Faction the avatar belongs to, stored alongside its AvatarId.
        /// </summary>
        public Faction Faction { get; set; }
        /// <summary>
        /// Id of the avatar.
        /// </summary>
        public int AvatarId { get; set; }
    }
}
