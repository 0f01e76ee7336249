// Stand-in for the Unity engine (UnityEngine), not the real engine: Application (data folder, platform,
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

        /// <summary>The folder that holds the Resources folder (002_PrileTia), else the program's folder.</summary>
        public static string dataPath
        {
            get
            {
                string resources = Resources.RootFolder;
                return resources == null ? AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) : Path.GetDirectoryName(resources);
            }
        }

        /// <summary>PRILETIA_PLATFORM (a RuntimePlatform name), else the desktop player of this OS.</summary>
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

        /// <summary>PRILETIA_REACHABILITY (a NetworkReachability name), else reachable via local area network.</summary>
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

        /// <summary>
        /// These can be set here and start from the fixed values in the static constructor; in
        /// Unity they are read-only and come from the player settings.
        /// </summary>
        public static string version { get; set; }
        public static string bundleIdentifier { get; set; }

        static Application()
        {
            version = "1.0";
            bundleIdentifier = "com.priletia.game";
        }

        public static int loadedLevel { get { return s_LoadedLevel; } }
        public static string loadedLevelName { get { return s_LoadedLevelName; } }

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

        /// <summary>
        /// Only sets a flag for the host to read; Unity's Quit closes the running player.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public sealed class Screen
    {
        static int s_Width = 1280;
        static int s_Height = 720;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get; set; }
        public static bool fullScreen { get; set; }

        static Screen() { dpi = 96f; }

        /// <summary>
        /// A fixed list of three 60 Hz modes, built anew on each read; Unity lists the modes the
        /// monitor supports.
        /// </summary>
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

        /// <summary>
        /// Width, height and fullScreen change at once; Unity applies a new resolution only when
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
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
    }
}
