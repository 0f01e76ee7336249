// The host's part: the popups of the popup repo as plain prefabs (a UIPanel and a UIPopup, no art), so that
// UIManager.ShowPopup opens a real popup whose close callback runs when the player closes it (the line
// "UIPopup.CloseAllPopup" does what the close button does). Opened and closed popups are printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PrileTia.Example
{
	public static class Popups
	{
		/// <summary>Registers a prefab for every popup row's path; called once the repos are loaded.</summary>
		public static void Register()
		{
			List<DATASET> rows = RepoManager.GetRepoData(RepoManager.Instance.PopuprepoID);
			if (rows == null)
				return;
			foreach (DATASET row in rows)
			{
				if (!row.ContainsKey("path"))
					continue;
				string name = row["path"].ToString();
				Engine.AddPrefab(name, delegate
				{
					GameObject popup = new GameObject(name);
					popup.AddComponent<UIPanel>();
					popup.AddComponent<UIPopup>();
					return popup;
				});
			}
			UIPopup.NewPopupEvent += delegate(object[] parm) { Console.WriteLine("popup " + ((UIPopup)parm[0]).ID + " " + Commands.Show(((UIPopup)parm[0]).InputParameter)); };
			UIPopup.PopupClosedEvent += delegate(object[] parm) { Console.WriteLine("popup " + ((UIPopup)parm[0]).ID + " closed"); };
		}
	}
}
