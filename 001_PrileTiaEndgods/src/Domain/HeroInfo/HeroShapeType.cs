/*
 * Hero shapes; Round is 0 and the default.
 */
namespace PrileTia.Endgods.Domain.HeroInfo
{
    public enum HeroShapeType
    {
        Round,
        Rectangle
    }
}
