/*
 * Settings for one enemy: hero and skin ids, scale, health and boss flag.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Domain
{
    public class EnemyInfo
    {
        public int HeroId { get; set; }
        public int SkinId { get; set; }
        public float Scale { get; set; }
        public int Health { get; set; }
        public bool IsBoss { get; set; }
    }
}
