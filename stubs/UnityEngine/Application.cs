// Stand-in for the Unity engine (UnityEngine), not the real engine: Application (data folders, platform,
// level loading through Engine.AddScene, OpenURL and Quit recorded for the host), Screen and Input.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class Application
    {
        internal static int s_LoadedLevel = -1;
        internal static string s_LoadedLevelName = string.Empty;
        static string s_PersistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_LogCallback;
        public static event LogCallback logMessageReceived;

        public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
        public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LogCallback = handler; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_LogCallback != null) s_LogCallback(condition, stackTrace, type);
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }

        /// <summary>The folder named by PRILETIA_DATA, else "PrileTia" under the temp folder; made if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("PRILETIA_DATA");
                    if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "PrileTia");
                    Directory.CreateDirectory(path);
                    s_PersistentDataPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                return s_PersistentDataPath;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "Temp");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The folder that holds the Resources folder (002_PrileTia).</summary>
        public static string dataPath
        {
            get
            {
                string resources = Resources.RootFolder;
                return resources == null ? AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) : Path.GetDirectoryName(resources);
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>The platform from PRILETIA_PLATFORM (a RuntimePlatform name), else the desktop player of this OS.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("PRILETIA_PLATFORM");
                RuntimePlatform p;
                if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out p)) return p;
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; }
        public static string version { get; set; }
        public static string bundleIdentifier { get; set; }
        public static string companyName { get; set; }
        public static string productName { get; set; }
        public static string unityVersion { get { return "4.6.9f1"; } }
        public static SystemLanguage systemLanguage { get; set; }
        public static bool isLoadingLevel { get; private set; }

        /// <summary>Reachability: PRILETIA_REACHABILITY names a NetworkReachability value; default via local area network.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("PRILETIA_REACHABILITY");
                NetworkReachability r;
                if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out r)) return r;
                return NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        static Application()
        {
            version = "1.0";
            bundleIdentifier = "com.priletia.game";
            productName = "PrileTia";
            companyName = "PrileTia";
            systemLanguage = SystemLanguage.English;
        }

        public static int loadedLevel { get { return s_LoadedLevel; } }
        public static string loadedLevelName { get { return s_LoadedLevelName; } }
        public static int levelCount { get { return Engine.SceneCount; } }

        public static void LoadLevel(int index) { Engine.QueueLevelLoad(index); }
        public static void LoadLevel(string name) { Engine.QueueLevelLoad(IndexOf(name)); }
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.QueueLevelLoad(index); }
        public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.QueueLevelLoad(IndexOf(levelName)); }

        static int IndexOf(string name)
        {
            int index = Engine.SceneIndex(name);
            if (index < 0) Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return index;
        }

        public static void OpenURL(string url) { Engine.RecordUrl(url); }

        public static void Quit() { Engine.QuitRequested = true; }

        public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.SceneIndex(levelName) >= 0; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed class Screen
    {
        static int s_Width = 1280;
        static int s_Height = 720;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get; set; }
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool showCursor { get; set; }

        static Screen()
        {
            dpi = 96f;
            orientation = ScreenOrientation.Landscape;
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[]
                {
                    new Resolution { width = 800, height = 600, refreshRate = 60 },
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 }
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen);
        }
    }

    /// <summary>Input: no device; the host presses keys for the next frame with Engine.PressKey/ReleaseKey.</summary>
    public sealed class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_Down = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> s_Up = new Dictionary<KeyCode, int>();

        internal static void KeyDown(KeyCode key) { s_Held.Add(key); s_Down[key] = Time.frameCount + 1; }
        internal static void KeyUp(KeyCode key) { s_Held.Remove(key); s_Up[key] = Time.frameCount + 1; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { int f; return s_Down.TryGetValue(key, out f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { int f; return s_Up.TryGetValue(key, out f) && f == Time.frameCount; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static int touchCount { get { return 0; } }
        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return false; } }
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 acceleration { get { return Vector3.zero; } }
    }
}
