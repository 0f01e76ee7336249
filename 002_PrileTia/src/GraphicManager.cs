/*
 * Keeps a pending screen resolution and fullscreen choice. Init reads width, height and the
 * fullscreen flag from PlayerPrefs into static fields and a UI flag. ChangeResolution and
 * SetFullScreen only stage changes and mark them dirty. ApplySettings then stores them and calls
 * Screen.SetResolution.
 */
using UnityEngine;
using System.Collections.Generic;

public static class GraphicManager
{
	private const string PrefResWidth = "Screenmanager Resolution Width";
	private const string PrefResHeight = "Screenmanager Resolution Height";
	private const string PrefResFullscreen = "Screenmanager Is Fullscreen mode";
	private const string PrefResQuality = "UnityGraphicsQuality";

	/// <summary>
	/// UI flag slot that carries the fullscreen choice between SetFullScreen and ApplySettings.
	/// </summary>
	public static int FlagID_IsFullscreen = 12;

	private static int width;
	private static int height;

	private static bool _settingsChanged;

	public static void Init()
	{
		GetSavedSettings();
	}

	#region Resolution

	public static void GetFactorySettings()
	{
		width = PlayerPrefs.GetInt (PrefResWidth);
		height = PlayerPrefs.GetInt (PrefResHeight);
		// Fullscreen is stored as an int, where 1 means on and any other value means off.
		UISetFlag.SetFlag (FlagID_IsFullscreen, (PlayerPrefs.GetInt (PrefResFullscreen) == 1), "IsFullscreen");
	}

	public static void GetSavedSettings()
	{
		width = PlayerPrefs.GetInt (PrefResWidth);
		height = PlayerPrefs.GetInt (PrefResHeight);
		UISetFlag.SetFlag (FlagID_IsFullscreen, (PlayerPrefs.GetInt (PrefResFullscreen) == 1), "IsFullscreen");
	}

	public static void ApplySettings()
	{
		// Nothing is written or resized until ChangeResolution or SetFullScreen has run.
		if(_settingsChanged)
		{
			PlayerPrefs.SetInt(PrefResWidth, width);
			PlayerPrefs.SetInt(PrefResHeight, height);
			PlayerPrefs.SetInt(PrefResFullscreen, UISetFlag.CheckFlag(FlagID_IsFullscreen) ? 1 : 0);
			Screen.SetResolution(width, height, UISetFlag.CheckFlag(FlagID_IsFullscreen));
		}
	}

	/// <summary>
	/// Each "resolution" entry uses the "WxH" form that ChangeResolution splits apart again.
	/// </summary>
	public static List<DATASET> GetResolutionList() {
		List<DATASET> dataList = new List<DATASET> ();

		Resolution[] list = Screen.resolutions;
		foreach (Resolution res in list) {
			DATASET d = new DATASET();
			d.Add("resolution", res.width + "x" + res.height);

			dataList.Add(d);
		}

		return dataList;
	}

	public static void ChangeResolution(DATASET input) {
		if(input.ContainsKey("resolution"))
		{
			// For example, "1920x1080" gives width 1920 and height 1080; a side of the 'x' that is
			// not a number makes int.Parse throw.
			string[] e = input["resolution"].ToString().Split('x');
			width = int.Parse(e[0]);
			height = int.Parse(e[1]);
			_settingsChanged = true;
		}
	}

	public static void SetFullScreen(bool isFullscreen) {
		UISetFlag.SetFlag (FlagID_IsFullscreen, isFullscreen, string.Empty);
		_settingsChanged = true;
	}
	
	#endregion
}
