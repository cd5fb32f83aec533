// Stand-in for the Unity engine: Screen, a fixed 960x640 landscape phone screen, and SystemInfo.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
		public static float dpi { get { return 326f; } }
		public static ScreenOrientation orientation { get; set; }
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		static string ms_sId;

		// Stable for this machine and user.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (ms_sId == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					ms_sId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return ms_sId;
			}
		}
		public static string deviceModel { get { return "Stand-in phone"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 1024; } }
		public static int graphicsMemorySize { get { return 256; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}
}
