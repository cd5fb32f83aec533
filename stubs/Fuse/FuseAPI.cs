// Stand-in for Fuse (analytics SDK): FuseAPI. No network: StartSession raises SessionStartReceived
// and then GameConfigurationReceived; GetGameConfig returns gameConfig (empty unless set);
// SetupPushNotifications is only logged.
using System.Collections.Generic;
using UnityEngine;

public static class FuseAPI
{
	public delegate void SessionStartReceivedHandler();
	public delegate void GameConfigurationReceivedHandler();

	public static event SessionStartReceivedHandler SessionStartReceived;
	public static event GameConfigurationReceivedHandler GameConfigurationReceived;

	public static Dictionary<string, string> gameConfig = new Dictionary<string, string>();

	public static void StartSession(string sAppKey)
	{
		Debug.Log("Fuse: session started for " + sAppKey);
		if (SessionStartReceived != null)
		{
			SessionStartReceived();
		}
		if (GameConfigurationReceived != null)
		{
			GameConfigurationReceived();
		}
	}

	public static Dictionary<string, string> GetGameConfig()
	{
		return new Dictionary<string, string>(gameConfig);
	}

	public static void SetupPushNotifications(string sProjectId)
	{
		Debug.Log("Fuse: no push notifications here (" + sProjectId + ")");
	}
}
