// The host's part (what Unity does for the game's code, and no more): builds the "Main" scene's objects,
// runs the frame loop, starts loading as the loading page does, then presses "buttons": each line read
// from standard input names a handler and its data, and what comes back is printed.
//
// Lines:
//   Type.Method arg ...   calls a static method of the game (UIActionManager, APIManager, ...) as a prefab's
//                         UIEventDelegate would, else the method of the scene's object of that type (a button's
//                         target); numbers, true/false, "text" or text, {json} for an object
//                         parameter, _ for a callback parameter (its DATASET is printed when it comes)
//   Type.Member           prints a field's or property's value (static, or of the scene's object of that type)
//   wait SECONDS          runs frames for that long (the server's answers come in the frame loop)
//   # ...                 a comment
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PrileTia.Example
{
	public static class Program
	{
		public const float FrameTime = 1f / 30f;

		static bool _loaded;
		static int _sdkCalls;
		static int _urls;

		public static int Main(string[] args)
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Engine.LogToConsole = true;
			HostSettings settings = HostSettings.Load();

			Scenes.Register(settings);
			AppLoader.AppLoadedEvent += delegate { _loaded = true; };
			Commands.Listen();

			Application.LoadLevel("Main");
			Step(FrameTime);
			Scenes.LoadingPage.StartLoad();

			StepUntil(delegate { return _loaded || LoadingPopup.LoadingEnded; }, 20f);
			if (!_loaded)
			{
				Console.WriteLine("loading stopped before AppLoadedEvent");
				Engine.Quit();
				return 1;
			}
			Console.WriteLine("AppLoadedEvent");
			Commands.PrintLoaded();
			Popups.Register();

			Commands.Run(Console.In);
			Engine.Quit();
			return 0;
		}

		/// <summary>One frame, with the chat client's incoming events handed to the main thread as Unity's
		/// XMPP plug-in expects; then prints the calls the SDK stand-ins recorded and the addresses given to
		/// Application.OpenURL since the last frame.</summary>
		public static void Step(float dt)
		{
			Engine.Step(dt);
			Matrix.Xmpp.Client.XmppClient.Poll();
			lock (SdkCalls.Log)
				for (; _sdkCalls < SdkCalls.Log.Count; _sdkCalls++)
					Console.WriteLine("sdk " + SdkCalls.Log[_sdkCalls]);
			for (; _urls < Engine.OpenedUrls.Count; _urls++)
				Console.WriteLine("url " + Engine.OpenedUrls[_urls]);
		}

		/// <summary>Runs frames for that many seconds, in real time as a device would, so that the servers'
		/// answers have the time they need.</summary>
		public static void Wait(float seconds)
		{
			for (int i = 0; i < (int)(seconds / FrameTime); i++)
			{
				Step(FrameTime);
				Thread.Sleep((int)(FrameTime * 1000));
			}
		}

		/// <summary>Runs frames in real time until done() or the time runs out.</summary>
		public static bool StepUntil(Func<bool> done, float seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done() && DateTime.UtcNow < end)
			{
				Step(FrameTime);
				Thread.Sleep(5);
			}
			return done();
		}
	}
}
