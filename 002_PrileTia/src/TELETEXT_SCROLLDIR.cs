/// <summary>
/// Scroll direction of the teletext ticker: sideways along the label width, or down along its
/// height.
/// </summary>
public enum TELETEXT_SCROLLDIR
{
	HORIZONTAL,
	VERTICAL
}
