// Stand-in for the Unity engine: Application (the data folder, level loading from the scenes the host
// registered with UnityPlayer.RegisterScene, platform facts). persistentDataPath may be set by the host.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal static int ms_nLoadedLevel = -1;
		static string ms_sPersistentDataPath = Path.Combine(Environment.CurrentDirectory, "PersistentData");

		// Settable here (a stand-in extra): the host chooses where saved data goes.
		public static string persistentDataPath { get { return ms_sPersistentDataPath; } set { ms_sPersistentDataPath = value; } }
		public static string temporaryCachePath { get { return Path.Combine(ms_sPersistentDataPath, "Cache"); } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static int loadedLevel { get { return ms_nLoadedLevel; } }
		public static string loadedLevelName { get { return ms_nLoadedLevel < 0 ? "" : UnityPlayer.ms_scenes[ms_nLoadedLevel].Key; } }
		public static int levelCount { get { return UnityPlayer.ms_scenes.Count; } }
		public static bool isLoadingLevel { get { return UnityPlayer.IsLoading; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static void LoadLevel(int index) { UnityPlayer.QueueLoad(index, false); }
		public static void LoadLevel(string name) { UnityPlayer.QueueLoad(Index(name), false); }
		public static AsyncOperation LoadLevelAsync(int index) { return UnityPlayer.QueueLoad(index, false); }
		public static AsyncOperation LoadLevelAsync(string name) { return UnityPlayer.QueueLoad(Index(name), false); }
		public static void LoadLevelAdditive(int index) { UnityPlayer.QueueLoad(index, true); }
		public static void LoadLevelAdditive(string name) { UnityPlayer.QueueLoad(Index(name), true); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return UnityPlayer.QueueLoad(index, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return UnityPlayer.QueueLoad(Index(name), true); }

		static int Index(string name)
		{
			int n = UnityPlayer.SceneIndex(name);
			if (n < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return n < 0 ? int.MaxValue : n;
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }
		public static string version { get { return "1.0"; } }
		public static string unityVersion { get { return "4.6.0"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }

		public static void Quit() { Debug.Log("Application.Quit"); }
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		internal static void Reset() { ms_nLoadedLevel = -1; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Spanish = 34, Unknown = 42 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
