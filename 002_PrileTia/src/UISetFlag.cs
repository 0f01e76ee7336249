using System.Collections.Generic;

/// <summary>
/// Global on/off flags by number, read by the UI (through UIActionManager.CheckFlag) and by game
/// code. A flag that was never set, or was removed, reads as off. The description only labels the
/// flag for debugging.
/// </summary>
public static class UISetFlag
{
	static Dictionary<int, bool> _flags = new Dictionary<int, bool>();
	static Dictionary<int, string> _flagDescriptions = new Dictionary<int, string>();
	static Dictionary<int, int> _flagCounts = new Dictionary<int, int>();

	public static void SetFlag(int id, bool val, string description = "")
	{
		_flags[id] = val;
		_flagDescriptions[id] = description;
	}

	public static bool CheckFlag(int id)
	{
		return _flags.ContainsKey(id) && _flags[id];
	}

	/// <summary>
	/// A number kept beside the flag, e.g. the battle result beside the won/lost flag. It is kept
	/// apart from the on/off value and is cleared with the flag.
	/// </summary>
	public static void SetFlagCount(int id, int count)
	{
		_flagCounts[id] = count;
	}

	public static int GetFlagCount(int id)
	{
		return _flagCounts.ContainsKey(id) ? _flagCounts[id] : 0;
	}

	public static void RemoveFlag(int id)
	{
		_flags.Remove(id);
		_flagDescriptions.Remove(id);
		_flagCounts.Remove(id);
	}

	public static void ClearAll()
	{
		_flags.Clear();
		_flagDescriptions.Clear();
		_flagCounts.Clear();
	}
}
