/*
 * Byte-sized object kinds; DEFENCE_AGENT shares Hero's value, 0.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum BattleObjectType : byte
    {
        Hero = 0,
        Projectile,
        Other,
        Trap,

        // The client's spelling.
        DEFENCE_AGENT = Hero
    }
}
