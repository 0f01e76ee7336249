using UnityEngine;
using System.Collections.Generic;

public class UIActionShowByPlatform : UIAction 
{
    public List<GameObject> Obj = new List<GameObject>();
    public bool ShowPC = true;
    public bool ShowAndroid = false;
    public bool ShowIOS = false;

	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm)) return false;

		// Every object takes the flag for the current platform.
		bool show = ShowPC;
#if UNITY_ANDROID
		show = ShowAndroid;
#elif UNITY_IOS
		show = ShowIOS;
#endif
		for (int i = 0; i < Obj.Count; i++)
		{
			Obj[i].SetActive(show);
		}

		_doneInit = true;

		return true;
	}
}
