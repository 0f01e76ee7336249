/*
 * An RGB color with one byte per channel, compared channel by channel.
 */
namespace PrileTia.Endgods.Domain
{
    public struct Color3
    {
        public byte r;
        public byte g;
        public byte b;

        public static bool operator ==(Color3 c1, Color3 c2)
        {
            return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b;
        }

        public static bool operator !=(Color3 c1, Color3 c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// All channels are 0, so under == it equals default(Color3).
        /// </summary>
        public static Color3 black = new Color3() {r = 0, b = 0, g = 0};
    }
}
