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
		public static int systemMemorySize { get { return 1024; } }
	}
}
