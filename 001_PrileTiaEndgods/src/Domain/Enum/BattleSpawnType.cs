/*
 * Projectile is 0, Trap 1 and Hero 2; ARTIFACT shares Hero's value.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum BattleSpawnType
    {
        Projectile = 0,
        Trap,
        Hero,

        // The client's spellings.
        PROJECTILE = Projectile,
        TRAP = Trap,
        ARTIFACT = Hero
    }
}
