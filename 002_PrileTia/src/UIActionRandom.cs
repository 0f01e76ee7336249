using UnityEngine;

/// <summary>
/// Random numbers for the UI.
/// </summary>
public static class UIActionRandom
{
	/// <summary>
	/// Unity's integer range: min is included and max is not, so (0, 5) gives 0 to 4, and equal
	/// bounds give min.
	/// </summary>
	public static int GetRandomIntStatic(int min, int max)
	{
		return Random.Range(min, max);
	}
}
