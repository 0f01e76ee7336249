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

		// Every object takes the ShowAndroid flag. ShowPC and ShowIOS are never read here.
		for (int i = 0; i < Obj.Count; i++)
		{
			Obj[i].SetActive(ShowAndroid);
		}

		_doneInit = true;

		return true;
	}
}
