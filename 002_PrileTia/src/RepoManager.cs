/*
 * Keeps a static registry of data repositories keyed by integer ID. Init reads the "repo.config"
 * text resource, splits it into ';'-separated entries of ','-separated fields, and uses reflection
 * to invoke a named public static method on a named type with the ID and path. AddCallback stores
 * one RepoInfo of delegates per ID. The lookup methods find that ID and call its get delegates,
 * returning null when the ID is unregistered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

using DalvaDor;

/// <summary>
/// One repository's record: its ID, its path and the delegates that serve it.
/// </summary>
public class RepoInfo
{
	public int ID;
	public string Path;
	public Action<int, object> LoadCallback;
	/// <summary>
	/// GetCallback receives the repository ID and an entry ID; GetRepoData passes the entry ID as a
	/// boxed int.
	/// </summary>
	public Func<int, object, List<DATASET>> GetCallback;
	public Func<int, List<DATASET>> GetAllCallback;
	public Action<int, object> UpdateCallback;
}



public class RepoManager : MonoBehaviour
{
	static RepoManager _instance;
	/// <summary>
	/// This dictionary is static, so registrations are shared by every RepoManager object.
	/// </summary>
	static Dictionary<int, RepoInfo> _repoDict = new Dictionary<int, RepoInfo>();
	
	public static RepoManager Instance { get { return _instance; } }
	
	/// <summary>
	/// Public fields are serialized by Unity, so the Inspector can override these defaults; callers
	/// pass them as repoID, for example AvatarRepoID 17.
	/// </summary>
	public int PageRepoID = 1;
	public int PopuprepoID = 2;
	public int MessageRepoID = 3;
	public int DialogRepoID = 4;
	public int SpeechRepoID = 5;
	public int SpeakerRepoID = 6;
	public int LevelRepoID = 7;
	public int HeroRepoID = 8;
	public int PrefabsRepoID = 9;
	public int PVPRoomRepoID = 10;
	public int PortraitRepoID = 11;
	public int IAPRepoID = 12;
	public int AIRepoID = 13;
	public int ComboRepoID = 14;
	public int PartsRepoID = 15;
	public int ColorRepoID = 16;
	public int AvatarRepoID = 17;
	public int SkinRepoID = 18;
	public int CampaignRepoID = 19;
	public int LanguageRepoID = 20;
	public int HeroUpgradeRepoID = 21;
	public int HeroSkillRepoID = 29;
	public int ResultCodeRepoID = 30;
	public int ResultStringRepoID = 31;
	public int AnnouncementCodeRepoID = 32;
	public int AnnouncementStringRepoID = 33;
	public int BossRepoID = 34;
	
	#region Msg
	//***********MSG BOX TEMPLATE - To get the messages that your code needs***********
	
	public int MsgID_UnlockHeavLvl = 300;
	public int MsgID_UnlockHellLvl = 301;

	#endregion

	void Awake()
	{
		if (RepoManager.Instance != null) {
			return;
		}
		
		DontDestroyOnLoad(this);
		_instance = this;
	}

	public static void Init()
	{
		// If the resource is missing, nothing is registered and every lookup returns null.
		TextAsset repoConfig = Resources.Load("repo.config") as TextAsset;
		if (repoConfig != null) {
			_init(repoConfig.text);
		}
	}

	static void _init(string fileContents)
	{
		int repoID = 0;
		string path;
		// The entry "7,T,M,p" becomes fields ["7","T","M","p"], so static T.M is called with (7,
		// "p"). Fields past the fourth are ignored, and entries with fewer than four fields, such
		// as the empty one after a trailing ';', are skipped.
		string[] entries = fileContents.Split(new char[] { ';' });
		for (int i = 0; i < entries.Length; i++) {
			string[] fields = entries[i].Trim().Split(new char[] { ',' });
			if (fields.Length > 3) {
				// A non-numeric ID throws FormatException. Type.GetType resolves a plain name only
				// in the calling assembly and mscorlib, so other types need an assembly-qualified
				// name.
				repoID = Convert.ToInt32(fields[0].Trim());
				Type repoType = Type.GetType(fields[1].Trim());
				MethodInfo registerMethod = repoType.GetMethod(fields[2].Trim(), BindingFlags.Public | BindingFlags.Static);
				path = fields[3].Trim();
				registerMethod.Invoke(null, new object[] { repoID, path });
			}
		}
	}

	public static void AddCallback(int id, string path, Action<int, object> loadCallback, Func<int, object, List<DATASET>> getCallback, Func<int, List<DATASET>> getAllCallback, Action<int, object> updateCallback)
	{
		// The first registration for an ID wins; a later duplicate is silently ignored.
		if (!_repoDict.ContainsKey(id)) {
			RepoInfo info = new RepoInfo();
			info.ID = id;
			info.Path = path;
			info.LoadCallback = loadCallback;
			info.GetCallback = getCallback;
			info.GetAllCallback = getAllCallback;
			info.UpdateCallback = updateCallback;
			_repoDict.Add(id, info);
		}
	}

	public static List<RepoInfo> GetRepoInfo()
	{
		List<RepoInfo> infoList = new List<RepoInfo>();
		// Builds a new list each call, in the dictionary's enumeration order.
		foreach (KeyValuePair<int, RepoInfo> e in _repoDict) {
			infoList.Add(e.Value);
		}
		return infoList;
	}

	public static RepoInfo GetRepoInfoByID(int id)
	{
		return _repoDict.ContainsKey(id) ? _repoDict[id] : null;
	}

	public static List<DATASET> GetRepoData(int repoID, int id)
	{
		if (_repoDict.ContainsKey(repoID)) {
			// Returns whatever the registered delegate returns.
			return _repoDict[repoID].GetCallback(repoID, id);
		}
		return null;
	}

	public static List<DATASET> GetRepoData(int repoID)
	{
		if (_repoDict.ContainsKey(repoID)) {
			return _repoDict[repoID].GetAllCallback(repoID);
		}
		return null;
	}

	/// <summary>
	/// Only the first dataset's first table under key is returned; null means the repo, the entry
	/// or the table was missing.
	/// </summary>
	public static DATATABLE GetRepoDataTable(int repoID, int id, string key = "")
	{
		DATATABLE table = null;
		List<DATASET> dataSet = GetRepoData(repoID, id);
		if (dataSet != null && dataSet.Count > 0) {
			List<DATATABLE> tableList = dataSet[0].GetTableList(key);
			if (tableList != null && tableList.Count > 0) {
				table = tableList[0];
			}
		}
		return table;
	}

	public static List<DATATABLE> GetRepoDataTableList(int repoID, int id, string key = "")
	{
		List<DATASET> dataSet = GetRepoData(repoID, id);
		if (dataSet != null && dataSet.Count > 0) {
			// Returns the first dataset's whole table list, not only its first table.
			return dataSet[0].GetTableList(key);
		}
		return null;
	}
};
