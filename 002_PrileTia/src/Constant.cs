/// <summary>
/// Fixed game numbers. A hero takes part in at least COMBO_WITH_MIN_HERO_NORMAL and at most
/// COMBO_WITH_MAX_HERO_NORMAL combo partners; the combo slot list lays out every count in between.
/// </summary>
public static class Constant
{
	public const int COMBO_WITH_MIN_HERO_NORMAL = 1;
	public const int COMBO_WITH_MAX_HERO_NORMAL = 8;
}
