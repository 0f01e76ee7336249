// The host's part: the objects of the game's two scenes, "Main" and "InGame", with the inspector fields
// they need, built as Unity would build them from the scene files (the scene files themselves and all art
// are not part of this project; a prefab the game loads and that is missing comes as a blank placeholder).
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.Chat;
using PrileTia.Endgods.Net.Web;
using UnityEngine;

namespace PrileTia.Example
{
	public static class Scenes
	{
		static HostSettings _settings;

		/// <summary>The loading page's loader; the page's UIEventDelegate calls its StartLoad.</summary>
		public static AppLoader LoadingPage { get; private set; }

		public static void Register(HostSettings settings)
		{
			_settings = settings;
			Engine.AddScene("Main", BuildMain);
			Engine.AddScene("InGame", BuildInGame);
		}

		static T Add<T>(string name) where T : Component
		{
			return new GameObject(name).AddComponent<T>();
		}

		static void BuildMain()
		{
			GameObject uiRoot = new GameObject("UI Root");
			uiRoot.tag = "UIRoot";
			uiRoot.AddComponent<UIRoot>();
			GameObject uiCamera = new GameObject("UI Camera");
			uiCamera.tag = "UICamera";
			uiCamera.AddComponent<Camera>();
			uiCamera.transform.parent = uiRoot.transform;

			Add<GameManager>("GameManager");
			Add<APIManager>("APIManager");
			Add<UIManager>("UIManager");
			Add<RepoManager>("RepoManager");
			Add<ResourceManager>("ResourceManager");
			Add<PlayerManager>("PlayerManager");
			Add<SaveManager>("SaveManager");
			Add<ShaderManager>("ShaderManager");
			GameObject analytics = new GameObject("AnalyticsManager");
			analytics.AddComponent<AnalyticsManager>();
			analytics.AddComponent<AppsFlyerManager>();
			analytics.AddComponent<MATManager>();
			analytics.AddComponent<GameAnalyticsManager>();
			Add<OneSignalPushRegister>("OneSignalPushRegister");
			Add<ReporterGUI>("ReporterGUI");

			GameObject server = new GameObject("ServerManager");
			WebClientJson web = new GameObject("WebClient").AddComponent<WebClientJson>();
			web.ServerAddress = _settings.WebServerAddress;
			web.transform.parent = server.transform;
			WebClientJson leaderboard = new GameObject("LeaderboardClient").AddComponent<WebClientJson>();
			leaderboard.ServerAddress = _settings.LeaderboardServerAddress;
			leaderboard.transform.parent = server.transform;
			PhotonClient photon = server.AddComponent<PhotonClient>();
			photon.ServerAddress = _settings.PhotonServerAddress;
			ServerTime serverTime = server.AddComponent<ServerTime>();
			ChatClient chat = server.AddComponent<ChatClient>();
			chat.ServerAddress = _settings.ChatServerAddress;
			chat.ServerTime = serverTime;
			ServerManager serverManager = server.AddComponent<ServerManager>();
			serverManager.WebClient = web;
			serverManager.LeaderboardClient = leaderboard;
			serverManager.PhotonClient = photon;
			serverManager.ChatClient = chat;
			serverManager.ServerTime = serverTime;

			GameObject loadingPage = new GameObject("LoadingPage");
			loadingPage.transform.parent = uiRoot.transform;
			if (_settings.LoadFromBundle)
				LoadingPage = BuildBundleLoader(loadingPage);
			else
				LoadingPage = loadingPage.AddComponent<AppLoader_Static>();
		}

		/// <summary>
		/// The loading page's AppLoader_Bundle with what its prefab holds: texts, download limit, and the delegate
		/// lists: each opens a popup (LoadingPopup prints it); the update prompts' OK goes on loading with the
		/// loader's own next step (the video prompt to the bundle check, the bundle prompt to the download).
		/// </summary>
		static AppLoader BuildBundleLoader(GameObject page)
		{
			AppLoader_Bundle loader = page.AddComponent<AppLoader_Bundle>();
			LoadingPopup popup = page.AddComponent<LoadingPopup>();
			loader.MaxDownloadThread = 2;
			loader.CheckServerText = "Checking server...";
			loader.ContactServerText = "Contacting server...";
			loader.LoadingDBText.Add("Loading data");
			loader.LoadingAssetText.Add("Downloading content");
			loader.VideoLoadingText.Add("Downloading videos");
			loader.OnErrorDelegateList.Add(Delegate(loader, popup, "ShowError"));
			loader.OnServerStateUnknownDelegateList.Add(Delegate(loader, popup, "ShowServerStateUnknown"));
			loader.OnClientOutdatedDelegateList.Add(Delegate(loader, popup, "ShowClientOutdated"));
			loader.OnVideoUpdateDelegateList.Add(Delegate(loader, popup, "ShowVideoUpdate"));
			loader.OnVideoUpdateDelegateList.Add(Delegate(loader, loader, "CheckAssetBundle"));
			loader.OnBundleUpdateDelegateList.Add(Delegate(loader, popup, "ShowBundleUpdate"));
			loader.OnBundleUpdateDelegateList.Add(Delegate(loader, loader, "StartDownload"));
			return loader;
		}

		static UIEventDelegate Delegate(UINode sender, MonoBehaviour target, string method)
		{
			UIEventDelegate call = new UIEventDelegate();
			call.Sender = sender;
			call.target = target;
			call.methodName = method;
			return call;
		}

		static void BuildInGame()
		{
			Add<Camera>("Main Camera");
			Add<InGameManager>("InGameManager");
			Add<ClientBattleManager>("ClientBattleManager");
			Add<AIManager>("AIManager");
			Add<SpectatorManager>("SpectatorManager");
			for (int player = 0; player < 2; player++)
			{
				ThroneMarker throne = Add<ThroneMarker>("Throne" + player);
				throne.PlayerIndex = player;
				for (byte lane = 0; lane < 3; lane++)
				{
					ArtifactMarker artifact = Add<ArtifactMarker>("Artifact" + player + "_" + lane);
					artifact.PlayerIndex = player;
					artifact.LaneIndex = lane;
				}
			}
		}
	}
}
