/*
 * Team roles; Leader is 0, so it is the default.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum TeamMemberRole
    {
        Leader = 0,
        Member = 1
    }
}
