// The host's part: the objects of the game's two scenes, "Main" and "InGame", with the inspector fields
// they need, built as Unity would build them from the scene files (the scene files themselves and all art
// are not part of this project: the battle's prefabs carry only their view components (BattlePrefabs.cs), and any
// other prefab the game loads comes as a blank placeholder).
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

			// The tutorial's objects: its commands holding the tutorial's gift, and the shop's hero entry whose listed
			// hero counts as not bought until the tutorial's buy step (flag 4) is set; the share button's camera, off
			// until a screenshot is scheduled.
			UIActionTutorialCommands tutorial = Add<UIActionTutorialCommands>("TutorialCommands");
			tutorial.TutorialGiftQuantity = 100;
			tutorial.TutorialGiftMessageID = 205;
			UIListItem_Hero shopHero = Add<UIListItem_Hero>("ShopHero");
			shopHero.CheckCollected = true;
			shopHero.CheckForceBuy = true;
			shopHero.TutorilForceBuyHeroId.Add(101);
			Camera shareCamera = Add<Camera>("ShareCamera");
			shareCamera.enabled = false;
			shareCamera.gameObject.AddComponent<UIActionTakeScreenshot>();
			tutorial.transform.parent = uiRoot.transform;
			shopHero.transform.parent = uiRoot.transform;
			shareCamera.transform.parent = uiRoot.transform;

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
			BattlePrefabs.Register();

			// The battle map's cameras: the game camera above the lanes looking down on them, and the
			// spectator camera on the rig that follows a hero.
			Camera gameCamera = Add<Camera>("Main Camera");
			gameCamera.tag = "MainCamera";
			gameCamera.transform.position = new Vector3(0f, 60f, 30f);
			gameCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			GameObject spectator = new GameObject("Spectator");
			Camera spectatorCamera = Add<Camera>("Spectator Camera");
			spectatorCamera.transform.parent = spectator.transform;
			spectatorCamera.transform.localPosition = new Vector3(0f, 6f, -10f);

			GameObject uiRoot = new GameObject("UI Root");
			uiRoot.tag = "UIRoot";
			uiRoot.AddComponent<UIRoot>();
			Camera uiCamera = Add<Camera>("UI Camera");
			uiCamera.tag = "UICamera";
			uiCamera.isOrthoGraphic = true;
			uiCamera.transform.parent = uiRoot.transform;

			// The battle HUD under the UI root: health and mana bars with their values, the clock, the fade
			// overlays, the floating damage text and one hero slot per hero of the selected deck.
			InGameManager inGame = Add<InGameManager>("InGameManager");
			// In tutorial mode the switch-side step (its event) comes once the player's throne has been hit.
			inGame.TutorialHealthThreshold = 0.99f;
			inGame.P1Health = Add<UISlider>("P1Health");
			inGame.P2Health = Add<UISlider>("P2Health");
			inGame.P1Mana = Add<UISlider>("P1Mana");
			inGame.P2Mana = Add<UISlider>("P2Mana");
			inGame.P1HealthValue = Add<UILabel>("P1HealthValue");
			inGame.P1ManaValue = Add<UILabel>("P1ManaValue");
			inGame.P2HealthValue = Add<UILabel>("P2HealthValue");
			inGame.P2ManaValue = Add<UILabel>("P2ManaValue");
			inGame.TimePassed = Add<UILabel>("TimePassed");
			inGame.P1HealthFade = Add<UISprite>("P1HealthFade");
			inGame.P1ManaFade = Add<UISprite>("P1ManaFade");
			inGame.P2HealthFade = Add<UISprite>("P2HealthFade");

			FloatingText floatingText = Add<FloatingText>("FloatingText");
			// Font is a private [SerializeField], set as the inspector sets it.
			typeof(FloatingText).GetField("Font", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(floatingText, floatingText.gameObject.AddComponent<UIFont>());
			floatingText.GuiCam = uiCamera;
			GameObject textMesh = new GameObject("Mesh");
			textMesh.AddComponent<MeshFilter>();
			textMesh.AddComponent<MeshRenderer>();
			textMesh.transform.parent = floatingText.transform;

			// The battle page fills each hero slot with its row of the selected deck, as its hero list does
			// (UIActionManager.GetSelectedHeroList), and on Start calls InGameManager.Init, which starts the battle.
			foreach (DATASET hero in UIActionManager.GetSelectedHeroList())
			{
				UIListItem_Hero slot = Add<UIListItem_Hero>("HeroSlot" + inGame.HeroItems.Count);
				slot.ListenToCooldown = true;
				slot.ListenToMana = true;
				slot.ListenToSpawn = true;
				slot.Init(hero);
				inGame.HeroItems.Add(slot);
			}
			UIDataSet battlePage = Add<UIDataSet>("BattlePage");
			UIEventDelegate startBattle = new UIEventDelegate();
			startBattle.target = inGame;
			startBattle.methodName = "Init";
			startBattle.Sender = battlePage;
			battlePage.InitDelegateList.Add(startBattle);

			Component[] hud = { inGame.P1Health, inGame.P2Health, inGame.P1Mana, inGame.P2Mana, inGame.P1HealthValue,
				inGame.P1ManaValue, inGame.P2HealthValue, inGame.P2ManaValue, inGame.TimePassed, inGame.P1HealthFade,
				inGame.P1ManaFade, inGame.P2HealthFade, floatingText, battlePage };
			foreach (Component widget in hud)
				widget.transform.parent = uiRoot.transform;
			foreach (UIBase slot in inGame.HeroItems)
				slot.transform.parent = uiRoot.transform;

			// The scene offers the replay buttons, so its battle manager records when the player turns recording on.
			Inspector.Defaults(Add<ClientBattleManager>("ClientBattleManager")).EnableRecording = true;
			Add<AIManager>("AIManager");
			SpectatorManager spectatorManager = Add<SpectatorManager>("SpectatorManager");
			spectatorManager.GameCamGrp = gameCamera;
			spectatorManager.SpectatorCamGrp = spectatorCamera;
			spectatorManager.Spectator = spectator.transform;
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
