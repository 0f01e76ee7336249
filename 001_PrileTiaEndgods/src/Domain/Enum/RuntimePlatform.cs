/*
 * Byte platform ids with gaps between them; other byte values cast in stay unnamed.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum RuntimePlatform : byte
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }
}
