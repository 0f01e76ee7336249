/// <summary>
/// Comparison used by a data filter entry.
/// </summary>
public enum COMPARE_TYPE
{
	EQUAL,
	NOT_EQUAL
}
