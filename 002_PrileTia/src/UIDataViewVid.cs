//------------------------------0--------------------------------
//	Description: Play video and control
//---------------------------------------------------------------

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIDataViewVid : UIDataView
{
	public MMT.MobileMovieTexture MovieTexture; //Video player object
	public string VidFile = string.Empty; //Default video file
	public string Key = "vid"; //SetValue key: value is the video name.
	public bool AutoPlay = true; //Whether to autoplay when enable or set value
	
	private bool _doneInit;
	private bool _started;
	private GameObject _vidObj;

	protected override void _onAwake()
	{
		if (MovieTexture != null)
		{
			_vidObj = MovieTexture.gameObject;
		}
	}
	
	protected override void _onStart()
	{
		// Play returns early until this flag is set, so an earlier SetValue with AutoPlay only
		// records VidFile and playback begins here.
		_started = true;
		if (AutoPlay) { Play(); }
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		// The video object is hidden first; MovieTexture.Stop is called only if a path was already
		// set up.
		Stop();
		
		if (dict.ContainsKey(Key) && dict[Key] is string)
		{
			VidFile = (string)dict[Key];
			// Clearing _doneInit makes the next Play rebuild the path for the new file.
			_doneInit = false;
			
			if (AutoPlay) { Play(); }
		}
		
		return false;
	}
	
	public void Play()
	{
		if (!_started) { return; }
		
		if (MovieTexture != null)
		{
			_initVid();
			
			if (_doneInit)
			{
				if (_vidObj != null) { _vidObj.SetActive(true); }
				StartCoroutine("_startPlay");
			}
		}
	}
	
	public void Stop()
	{
		if (_vidObj != null) { _vidObj.SetActive(false); }
		
		if (!_doneInit) { return; }
		
		if (MovieTexture != null)
		{
			MovieTexture.Stop();
		}
	}
	
	//-------------------------------
	// local method
	//-------------------------------
	private void _initVid()
	{
		if (_doneInit) { return; }
		if (string.IsNullOrEmpty(VidFile)) { return; }
		
		int vidVersion = ResourceManager.GetVidVersion(VidFile);
		
		// A negative version ends set-up with _doneInit still false, so Play shows nothing.
		if (vidVersion < 0) { return; }
		
		// For example, name intro with version 3 becomes intro@3 followed by VID_FILE_EXTENSION.
		string newPath = VidFile + "@" + vidVersion + ConfigManager.VID_FILE_EXTENSION;
		
		if (MovieTexture != null)
		{
			// Only a file already present under persistentDataPath is used; otherwise set-up fails
			// and the next Play tries again.
			if (System.IO.File.Exists(Application.persistentDataPath + '/' + newPath))
			{
				MovieTexture.AbsolutePath = true;
				MovieTexture.Path = Application.persistentDataPath + '/' + newPath;
				
				_doneInit = true;
			}
		}
	}

	IEnumerator _startPlay()
	{
		// Waits one frame at a time until HaveContext is true before starting playback.
		while (!MovieTexture.HaveContext) { yield return null; }
		
		MovieTexture.Play();
	}
}
