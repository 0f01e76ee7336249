/*
 * Holds the game's global settings as static fields with built-in defaults, and lets a
 * "key=value;" text override some of them. Init reads a text asset from Resources and passes it to
 * InitConfig as a local load. InitConfig splits the text into a table and copies each recognised
 * key into its field through the typed _setValue overloads, so a key that is absent leaves its
 * field untouched. A few keys that describe the build are read only on a local load. The other
 * methods set audio, effects and language, and only a language change notifies listeners; two
 * helpers build the version string.
 */
using UnityEngine;
using System;
using System.Collections;

public static class ConfigManager
{
	/// <summary>
	/// Raised by SetLanguage only when the language number actually changes, so subscribers can
	/// reload their text.
	/// </summary>
	public delegate void LocalizationHandler();
	public static event LocalizationHandler LanguageChange;

	/// <summary>
	/// Index into each message's list of translations; LanguageManager.ExtractFromLanguage clamps
	/// it, so a number past the last translation shows the last one.
	/// </summary>
	public static int GAME_LANGUAGE = 0;

	public static int BUILD_VERSION = 0; 
	public static string CLIENT_VERSION = string.Empty;

	public static bool IS_RELEASE = false;

	public static int MinUsernameLength = 3;
	public static int MaxUsernameLength = 30;

	public static int MinPasswordLength = 6;
	public static int MaxPasswordLength = 15;

	public static int MinTeamnameLength = 3;
	public static int MaxTeamnameLength = 30;
	
	public static bool LOAD_FROM_BUNDLE = true;
	public static bool ENABLE_TUTORIAL = true;
	/// <summary>
	/// Overwritten with ENABLE_TUTORIAL at the end of every InitConfig call, whether or not the
	/// text named the tutorial key.
	/// </summary>
	public static bool ENABLE_TUTORIAL_ORI = true;
    public static bool IGNORE_BUNDLE_CRC = true;

	public static int MIN_LEVEL_TO_PVP = 5;
	public static string VID_FILE_EXTENSION = ".ogg";

	public static int MAX_DECK_PER_FACTION = 3;

	public static string DEFAULT_BUTTON_CLICK_SOUND = "CoinStar";
	
	public static bool ENABLE_FX = true;
	public static bool ENABLE_ANNOUNCER_VOICE = true;

	public static string SUPPORT_URL = "http://www.game-support.example";
	public static string SURVEY_URL = "http://survey.example/forms/player-survey";
	public static string SUPPORT_EMAIL = "support@studio-mail.example";

	public static string MAT_ADVERTISERID = "YOUR_MAT_ADVERTISER_ID";
	public static string MAT_CONVERSIONKEY = "YOUR_MAT_CONVERSION_KEY";

	public static long CUSTOMER_SUPPORT_CHAT_ID = 123;

	public static long MAX_CACHE_SPACE = 1000000000;

	/// <summary>
	/// The volume properties only store the value, with no range check and no event on change.
	/// </summary>
	private static float _global_vol = 1f;
	public static float GLOBAL_VOL 
	{ 
		get
		{ return _global_vol; }

		set
		{ _global_vol = value; }
	}

	private static float _music_vol = 1f;
	public static float MUSIC_VOL 
	{ 
		get
		{ return _music_vol; }

		set
		{ _music_vol = value; }
	}

	private static float _sfx_vol = 1f;
	public static float SFX_VOL 
	{ 
		get
		{ return _sfx_vol; }

		set
		{ _sfx_vol = value; }
	}

	public static string GAME_BUNDLE_VERSION = "EndGods_BundleVersion";

	public static string UPDATE_URL = "http://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";

	public static string ANDROID_RATE_US_URL = "market://details?id=YOUR_ANDROID_APP_ID";
	public static string IOS_7_RATE_US_URL = "itms-apps://itunes.apple.com/app/YOUR_IOS_APP_ID";
	public static string IOS_RATE_US_URL = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=YOUR_IOS_APP_ID";
	
	public static bool READ_LOCAL_BUNDLE = false;

	public static string MAIN_URL = "http://cdn.game-content.example/";
	/// <summary>
	/// Static initializers run in declaration order, so MAIN_URL and S3URL must stay above the
	/// fields built from them; moved below, they would still be null here and the results would
	/// hold only the suffix.
	/// </summary>
	public static string ASSET_BUNDLE_URL = MAIN_URL + "AssetBundles/Android/";
	public static string VID_URL = MAIN_URL + "vid/";
	
	public static string CONFIG_URL = "http://cdn.game-content.example/AssetBundles/Android/";
	public static  string S3URL = "http://assets-storage.example/AssetBundles/Android/";
    public static  string SERVER_STATE_URL = S3URL + "endgods_server.txt";
	public static string ASSET_BUNDLE_LIST = S3URL + "endgods_bundle.txt";
	public static string S3VersionFileUrl = "http://assets-storage.example/PcPatch/versions.txt";
	public static string VID_VERSION_LIST = S3URL + "endgods_vid.txt";

	/// <summary>
	/// A missing asset leaves every default in place. When the asset exists it is applied with
	/// isLocalInit set, and this is the only call in this class that sets it.
	/// </summary>
	public static void Init()
	{
		TextAsset textAsset = Resources.Load ("local.game.config") as TextAsset;
		
		if (textAsset == null)
			return;
		
		InitConfig (textAsset.text, true);
	}

	/// <summary>
	/// Null or empty text changes nothing. For example, "MIN_LEVEL_TO_PVP = 7; IS_RELEASE=True"
	/// sets MIN_LEVEL_TO_PVP to 7, and sets IS_RELEASE to true only on a local load.
	/// </summary>
	public static void InitConfig(string fileContents, bool isLocalInit = false)
	{
		if (string.IsNullOrEmpty (fileContents)) {
			return;
		}

		Hashtable configDict = new Hashtable ();
		
		// Pairs are split on ';' and each pair on its first '='; any later '=' stays in the value,
		// and pieces without '=' are skipped. Later duplicate keys overwrite earlier ones.
		string[] configs = fileContents.Split (new Char[] { ';' });
		
		for (int i = 0; i < configs.Length; i++) {
			string[] coord = configs [i].Split (new Char[] { '=' }, 2);
			
			if (coord.Length > 1) {
				// Trimming makes spaces around '=' and ';' harmless, but keys stay case-sensitive
				// because Hashtable compares strings exactly.
				configDict [coord [0].Trim ()] = coord [1].Trim ();	
			}
		}
		
		// These keys describe the build itself; a call with isLocalInit false ignores them.
		if (isLocalInit) {

			if (configDict.ContainsKey ("CLIENT_VERSION")) {
				_setValue (configDict, "CLIENT_VERSION", ref CLIENT_VERSION);
			}

			if (configDict.ContainsKey ("IS_RELEASE")) {
				_setValue (configDict, "IS_RELEASE", ref IS_RELEASE);
			}

			if (configDict.ContainsKey ("BUILD_VERSION")) {
				_setValue (configDict, "BUILD_VERSION", ref BUILD_VERSION);
			}

			if (configDict.ContainsKey ("GAME_LANGUAGE")) {
				_setValue (configDict, "GAME_LANGUAGE", ref GAME_LANGUAGE);
			}

			// IS_RELEASE was assigned just above, so the value in this same text decides; "true"
			// there blocks the LOAD_FROM_BUNDLE override.
			if (!IS_RELEASE) {
				if (configDict.ContainsKey ("LOAD_FROM_BUNDLE")) {
					_setValue (configDict, "LOAD_FROM_BUNDLE", ref LOAD_FROM_BUNDLE);
				}
			}
		}

		// Only ASSET_BUNDLE_URL is rebuilt from the new base; VID_URL keeps the value built from
		// the default MAIN_URL.
		if (configDict.ContainsKey ("MAIN_URL")) {
			_setValue (configDict, "MAIN_URL", ref MAIN_URL);
			ASSET_BUNDLE_URL = MAIN_URL + "AssetBundles/Android/";
		}

		// Unlike the build keys above, CLIENT_VERSION is also applied on non-local loads, so a
		// later text can replace the value read locally.
		if (configDict.ContainsKey ("CLIENT_VERSION")) {
			_setValue (configDict, "CLIENT_VERSION", ref CLIENT_VERSION);
		}

		if (configDict.ContainsKey ("IGNORE_BUNDLE_CRC")) {
			_setValue (configDict, "IGNORE_BUNDLE_CRC", ref IGNORE_BUNDLE_CRC);
		}

		if (configDict.ContainsKey ("ENABLE_TUTORIAL")) {
			_setValue (configDict, "ENABLE_TUTORIAL", ref ENABLE_TUTORIAL);
		}

		if (configDict.ContainsKey ("DEFAULT_BUTTON_CLICK_SOUND")) {
			_setValue (configDict, "DEFAULT_BUTTON_CLICK_SOUND", ref DEFAULT_BUTTON_CLICK_SOUND);
		}

		if (configDict.ContainsKey ("MIN_LEVEL_TO_PVP")) {
			_setValue (configDict, "MIN_LEVEL_TO_PVP", ref MIN_LEVEL_TO_PVP);
		}

		if (configDict.ContainsKey ("VID_FILE_EXTENSION")) {
			_setValue (configDict, "VID_FILE_EXTENSION", ref VID_FILE_EXTENSION);
		}

		if (configDict.ContainsKey ("MAX_DECK_PER_FACTION")) {
			_setValue (configDict, "MAX_DECK_PER_FACTION", ref MAX_DECK_PER_FACTION);
		}

		if (configDict.ContainsKey ("MinUsernameLength")) {
			_setValue (configDict, "MinUsernameLength", ref MinUsernameLength);
		}

		if (configDict.ContainsKey ("MaxUsernameLength")) {
			_setValue (configDict, "MaxUsernameLength", ref MaxUsernameLength);
		}

		if (configDict.ContainsKey ("MinPasswordLength")) {
			_setValue (configDict, "MinPasswordLength", ref MinPasswordLength);
		}

		if (configDict.ContainsKey ("MaxPasswordLength")) {
			_setValue (configDict, "MaxPasswordLength", ref MaxPasswordLength);
		}

		if (configDict.ContainsKey ("ANDROID_RATE_US_URL")) {
			_setValue (configDict, "ANDROID_RATE_US_URL", ref ANDROID_RATE_US_URL);
		}
		
		if (configDict.ContainsKey ("IOS_7_RATE_US_URL")) {
			_setValue (configDict, "IOS_7_RATE_US_URL", ref IOS_7_RATE_US_URL);
		}
		
		if (configDict.ContainsKey ("IOS_RATE_US_URL")) {
			_setValue (configDict, "IOS_RATE_US_URL", ref IOS_RATE_US_URL);
		}

		if (configDict.ContainsKey ("SUPPORT_URL")) {
			_setValue (configDict, "SUPPORT_URL", ref SUPPORT_URL);
		}

		if (configDict.ContainsKey ("SUPPORT_EMAIL")) {
			_setValue (configDict, "SUPPORT_EMAIL", ref SUPPORT_EMAIL);
		}

		if (configDict.ContainsKey ("SURVEY_URL")) {
			_setValue (configDict, "SURVEY_URL", ref SURVEY_URL);
		}

		if (configDict.ContainsKey ("MAT_ADVERTISERID")) {
			_setValue (configDict, "MAT_ADVERTISERID", ref MAT_ADVERTISERID);
		}
		
		if (configDict.ContainsKey ("MAT_CONVERSIONKEY")) {
			_setValue (configDict, "MAT_CONVERSIONKEY", ref MAT_CONVERSIONKEY);
		}
		
		if (configDict.ContainsKey ("MAX_CACHE_SPACE")) {
			_setValue (configDict, "MAX_CACHE_SPACE", ref MAX_CACHE_SPACE);
		}		

		if (configDict.ContainsKey ("CUSTOMER_SUPPORT_CHAT_ID")) {
			_setValue (configDict, "CUSTOMER_SUPPORT_CHAT_ID", ref CUSTOMER_SUPPORT_CHAT_ID);
		}	

		ENABLE_TUTORIAL_ORI = ENABLE_TUTORIAL;
	}

	#region Convert Hash to Value

	private static void _setValue (System.Collections.Hashtable hash, string key, ref string output)
	{	
		output = hash [key] as string;
	}

	/// <summary>
	/// Compares with "true" ignoring case: "True" or "TRUE" give true, while "1", "yes" or any
	/// other text give false.
	/// </summary>
	private static void _setValue (System.Collections.Hashtable hash, string key, ref bool output)
	{	
		string s = hash [key] as string;
		s = s.ToLowerInvariant ();
		output = ((s == "true") ? true : false);
	}

	/// <summary>
	/// Convert.ToInt32 parses the stored string and throws on text that is not a number or is out
	/// of range, which stops InitConfig before it reads the keys after this one. The long and float
	/// overloads behave the same way.
	/// </summary>
	private static void _setValue (System.Collections.Hashtable hash, string key, ref int output)
	{	
		output = Convert.ToInt32 (hash [key]);
	}

	private static void _setValue (System.Collections.Hashtable hash, string key, ref long output)
	{	
		output = Convert.ToInt64 (hash [key]);
	}

	private static void _setValue (System.Collections.Hashtable hash, string key, ref float output)
	{	
		output = Convert.ToSingle (hash [key]);
	}

	/// <summary>
	/// The number is cast to PLATFORM_TYPE without checking that the enum defines it.
	/// </summary>
	private static void _setValue (System.Collections.Hashtable hash, string key, ref PLATFORM_TYPE output)
	{	
		output = (PLATFORM_TYPE)Convert.ToInt32 (hash [key]);
	}

	#endregion

	/// <summary>
	/// An equal value returns early; otherwise only the flag changes, and no event is raised.
	/// </summary>
	public static void EnableFX(bool val)
	{
		if (ENABLE_FX == val) {
			return;
		}

		ENABLE_FX = val;
	}

	public static void EnableAnnouncerVoice(bool val)
	{
		if (ENABLE_ANNOUNCER_VOICE == val) {
			return;
		}

		ENABLE_ANNOUNCER_VOICE = val;
	}

	public static void EnableBot(bool val)
	{

	}

	/// <summary>
	/// As in the other volume setters, an equal value returns early and a new one is stored through
	/// the property without clamping.
	/// </summary>
	public static void SetGlobalVol(float val)
	{
		if (GLOBAL_VOL == val) {
			return;
		}

		GLOBAL_VOL = val;
	}

	public static void SetMusicVol(float val)
	{
		if (MUSIC_VOL == val) {
			return;
		}
		
		MUSIC_VOL = val;
	}

	public static void SetSFXVol(float val)
	{
		if (SFX_VOL == val) {
			return;
		}
		
		SFX_VOL = val;
	}

	/// <summary>
	/// An unchanged language returns before the event, so listeners do not reload for nothing.
	/// </summary>
	public static void SetLanguage(int lan)
	{
		if (lan == GAME_LANGUAGE) {
			return;
		}

		GAME_LANGUAGE = lan;

		if (LanguageChange != null) {
			LanguageChange();
		}
	}

	/// <summary>
	/// Puts " v" before GetClientVersion; with CLIENT_VERSION "1.2." and bundle version 5, the
	/// label is " v1.2.5".
	/// </summary>
	public static string GetVersionLabel()
	{
		string verReport = string.Empty;

		verReport += " v" + GetClientVersion();

		return verReport;
	}

	/// <summary>
	/// The two parts are joined with no separator, so any dot between them must already end
	/// CLIENT_VERSION.
	/// </summary>
	public static string GetClientVersion()
	{
		return CLIENT_VERSION.ToString() + ResourceManager.BundleVersion.ToString();
	}

}
