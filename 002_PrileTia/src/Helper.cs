using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Holoville.HOTween;

/// <summary>
/// Small shared helpers: server time, text, paths, lists and scene objects.
/// </summary>
public static class Helper
{
	static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

	/// <summary>
	/// Local clock minus server clock, set at login. Adding it to a server time gives local time;
	/// subtracting it from the local clock gives the server's now.
	/// </summary>
	public static TimeSpan ServerTimeDifference = TimeSpan.Zero;

	/// <summary>
	/// Seconds since 1970 (UTC), appended to URLs so that no cache answers with an old file.
	/// </summary>
	public static long TimeStamp
	{
		get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
	}

	public static bool HasInternet
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	public static bool HasWiFi
	{
		get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
	}

	public static DateTime ConvertToLocalTime(DateTime serverTime)
	{
		return serverTime.Add(ServerTimeDifference);
	}

	/// <summary>
	/// True once the server's now has reached the given server time.
	/// </summary>
	public static bool ServerTimeExpired(DateTime serverTime)
	{
		return (DateTime.Now - ServerTimeDifference) >= serverTime;
	}

	/// <summary>
	/// Reads a DateTime stored under key, either as a DateTime (as Json.NET reads dates) or as
	/// text. parsed is false, and the result DateTime.MinValue, when the key is missing or the value
	/// does not read as a date.
	/// </summary>
	public static DateTime ConvertDatasetToDateTime(string key, DATASET data, out bool parsed)
	{
		DateTime result = DateTime.MinValue;
		parsed = false;

		if (data != null && data.ContainsKey(key) && data[key] != null)
		{
			if (data[key] is DateTime)
			{
				result = (DateTime)data[key];
				parsed = true;
			}
			else
			{
				parsed = DateTime.TryParse(data[key].ToString(), out result);
			}
		}
		return result;
	}

	/// <summary>
	/// A light check of the form name@domain.tld; null or empty is not valid.
	/// </summary>
	public static bool IsValidEmail(string email)
	{
		if (string.IsNullOrEmpty(email))
			return false;

		return _emailRegex.IsMatch(email.Trim());
	}

	/// <summary>
	/// The asset name of a path: folders and extension removed, with '/' or '\' as separator, e.g.
	/// "Bundle/Src/Map/Map01.txt" gives "Map01".
	/// </summary>
	public static string StripPath(string path)
	{
		if (string.IsNullOrEmpty(path))
			return string.Empty;

		string name = path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
		int dot = name.LastIndexOf('.');
		if (dot > 0)
			name = name.Substring(0, dot);
		return name;
	}

	/// <summary>
	/// Returns a new list ordered by the value under key, ascending. Two numbers compare as
	/// numbers ("2" before "10"), anything else as text. Items without the key go last. Items
	/// that compare equal keep their order.
	/// </summary>
	public static List<DATASET> SortListByKey(List<DATASET> list, string key)
	{
		return list.OrderBy(d => d, new DatasetKeyComparer(key)).ToList();
	}

	/// <summary>
	/// Replaces each "{name}" in format with the value under name, e.g. "Hi {nick}" with nick=Ann
	/// gives "Hi Ann". Names not in the dictionary stay as they are; a null value gives "".
	/// </summary>
	public static string FormatFromDictionary(string format, Dictionary<string, object> values)
	{
		string result = format;
		foreach (KeyValuePair<string, object> pair in values)
		{
			result = result.Replace("{" + pair.Key + "}", pair.Value != null ? pair.Value.ToString() : string.Empty);
		}
		return result;
	}

	/// <summary>
	/// Pauses or resumes a running sequence; a null one is ignored.
	/// </summary>
	public static void HandleSequenceOnPause(Sequence seq, bool pause)
	{
		if (seq == null)
			return;

		if (pause)
			seq.Pause();
		else
			seq.Play();
	}

	/// <summary>
	/// Puts the object and everything under it on the layer.
	/// </summary>
	public static void SetTransformHierarchyLayer(Transform root, int layer)
	{
		Transform[] transforms = root.GetComponentsInChildren<Transform>();
		for (int i = 0; i < transforms.Length; i++)
		{
			transforms[i].gameObject.layer = layer;
		}
	}

	class DatasetKeyComparer : IComparer<DATASET>
	{
		string _key;

		public DatasetKeyComparer(string key)
		{
			_key = key;
		}

		public int Compare(DATASET a, DATASET b)
		{
			bool hasA = a.ContainsKey(_key) && a[_key] != null;
			bool hasB = b.ContainsKey(_key) && b[_key] != null;
			if (!hasA || !hasB)
				return (hasA ? 0 : 1) - (hasB ? 0 : 1);

			string textA = a[_key].ToString();
			string textB = b[_key].ToString();
			double numA, numB;
			if (double.TryParse(textA, out numA) && double.TryParse(textB, out numB))
				return numA.CompareTo(numB);

			return string.CompareOrdinal(textA, textB);
		}
	}
}
