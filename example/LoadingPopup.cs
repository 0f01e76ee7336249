// The host's part: the popups the loading page's delegate lists would open (a prefab's message popup), printed
// with the message the loader hands over in its OutputParameter. The loader goes no further after an error,
// an unknown server state or an outdated client: those popups end the loading.
using System;
using UnityEngine;

namespace PrileTia.Example
{
	public class LoadingPopup : MonoBehaviour
	{
		public static bool LoadingEnded;

		public void ShowError(object parm) { Print("error", parm); LoadingEnded = true; }

		public void ShowServerStateUnknown(object parm) { Print("server state unknown", parm); LoadingEnded = true; }

		public void ShowClientOutdated(object parm) { Print("client outdated", parm); LoadingEnded = true; }

		public void ShowVideoUpdate(object parm) { Print("video update", parm); }

		public void ShowBundleUpdate(object parm) { Print("bundle update", parm); }

		static void Print(string kind, object parm)
		{
			DATASET data = parm as DATASET;
			object message = data != null && data.ContainsKey("message") ? data["message"] : null;
			Console.WriteLine("loading popup " + kind + ": " + message);
		}
	}
}
