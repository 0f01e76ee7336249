/*
 * Looks up localized messages from the message repository, one row per language, picked by
 * ConfigManager.GAME_LANGUAGE. GetString then fills placeholders in a way chosen by the type of
 * parm.
 */
using UnityEngine;
using System.Collections.Generic;

public static class LanguageManager
{
	/// <summary>
	/// Only a DATASET holding prefKey changes the language.
	/// </summary>
	public static void SetLanguage (string prefKey, object parm)
	{
		if (parm != null && parm is DATASET) {
			DATASET setting = (DATASET)parm;

			if (setting.ContainsKey (prefKey)) {
				int lang = System.Convert.ToInt32(setting[prefKey]);
				ConfigManager.SetLanguage(lang);
			}
		}
	}

	public static List<DATASET> GetLanguageList ()
	{
		return RepoManager.GetRepoData (RepoManager.Instance.LanguageRepoID);
	}

	public static string GetString (int id, object parm = null)
	{
		string retString = ExtractFromLanguage (RepoManager.GetRepoDataTableList (RepoManager.Instance.MessageRepoID, id, "language"));

		if (parm != null) {
			// This form needs a char marker first and a List<string> second; other element types
			// make the casts throw.
			if (parm is object[]) {
				object[] p = (object[])parm;

				if (p != null && p.Length > 1) {
					char ch = (char)p [0];
					List<string> value = (List<string>)p [1];

					retString = ReplaceCharWithString (retString, value, ch);
				}
			}

			if (parm is List<object>) {
				retString = string.Format (retString, (parm as List<object>).ToArray ());
			}

			if (parm is Dictionary<string, object>) {
				retString = Helper.FormatFromDictionary (retString, (Dictionary<string, object>)parm);
			}
		}

		return retString;
	}

	#region Helper
	public static string ExtractFromLanguage (List<DATATABLE> dataTable)
	{
		string output = string.Empty;

		if (dataTable != null && dataTable.Count > 0){
			// Clamping keeps the index in range: with three translations, language 5 reads row 2
			// and a negative language reads row 0.
			int idx = Mathf.Clamp (ConfigManager.GAME_LANGUAGE, 0, dataTable.Count - 1);
			output = dataTable [idx].GetValue ("value");
		}

		return output;
	}

	/// <summary>
	/// Each marker takes the value at the same position. For example, "a#b#c" with ["X"] gives
	/// "aXbc", and "a#b" with ["1","2"] gives "a1b2", because a value is also added after the last
	/// segment.
	/// </summary>
	public static string ReplaceCharWithString (string input, List<string> values, char charToReplace = '#')
	{
		string newString = string.Empty;

		string[] segments = input.Split (charToReplace);

		for (int i = 0; i < segments.Length; i++) {
			newString += segments [i];

			if (values != null && i < values.Count) {
				newString += values [i];
			}
		}

		return newString;
	}

	#endregion

}
