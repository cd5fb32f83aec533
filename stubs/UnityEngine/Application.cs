// Stand-in for the Unity engine: Application (the data folder, level loading from the scenes the host
// registered with UnityPlayer.RegisterScene). persistentDataPath may be set by the host.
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

		public static string loadedLevelName { get { return ms_nLoadedLevel < 0 ? "" : UnityPlayer.ms_scenes[ms_nLoadedLevel].Key; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static void LoadLevel(int index) { UnityPlayer.QueueLoad(index, false); }
		public static void LoadLevel(string name) { UnityPlayer.QueueLoad(Index(name), false); }
		public static AsyncOperation LoadLevelAsync(string name) { return UnityPlayer.QueueLoad(Index(name), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return UnityPlayer.QueueLoad(Index(name), true); }

		static int Index(string name)
		{
			int n = UnityPlayer.SceneIndex(name);
			if (n < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return n < 0 ? int.MaxValue : n;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		internal static void Reset() { ms_nLoadedLevel = -1; }
	}

	public enum ThreadPriority { Low = 0, High = 4 }
}
