/*
 * Holds the selected skin id, starting at 0.
 */
namespace PrileTia.Endgods.Domain.HeroInfo
{
    public class HeroSkins
    {
        public int CurrentSkin { get; set; }

        public HeroSkins()
        {
            CurrentSkin = 0;
        }
    }
}
