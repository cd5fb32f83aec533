// Stand-in for the Unity engine: Debug, logging to standard output (warnings and errors marked), and
// Gizmos (the editor's scene-view drawing: nothing is drawn).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// A development build: the program built in the Debug configuration.
#if DEBUG
		public static bool isDebugBuild { get { return true; } }
#else
		public static bool isDebugBuild { get { return false; } }
#endif

		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.Out.WriteLine("Exception: " + exception); }
		public static void Break() { Log("Debug.Break"); }
	}

	// Editor drawing in the scene view: nothing to draw here.
	public static class Gizmos
	{
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
