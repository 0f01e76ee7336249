/*
 * Team modes; FREE is another name for Public, 0.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum TeamMode
    {
        Public = 0,
        Private,
        Protected,
        // The client's spelling.
        FREE = Public
    }
}
