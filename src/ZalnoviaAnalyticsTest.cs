/*
 * Starts a Fuse session with the stored app key and, once the session-start event fires, sets up
 * push notifications with the stored project id. When game configuration arrives, every key/value
 * pair is logged. The configuration subscription is made in Awake, the session one in
 * StartSession.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZalnoviaAnalyticsTest : ZalnoviaSingleton<ZalnoviaAnalyticsTest>
{
	public string	m_sGoogleProjectId = "YOUR_GOOGLE_PROJECT_ID";
	public string	m_sFuseAppKey = "YOUR_FUSE_APP_KEY";

    Dictionary <string, string> m_fuseLatestABTestData;
	
    public static void StartSession()
	{
        // Subscribed before StartSession so a start event raised during that call is not missed.
        // Each call adds another subscription, and EndSession removes one at a time.
        FuseAPI.SessionStartReceived += FuseSessionStarted;
		Debug.Log( "ZalnoviaAnalytics[Fuse] - Start Fuse session" );
        FuseAPI.StartSession(ZalnoviaAnalyticsTest.Get.m_sFuseAppKey);
	}
	
	public static void EndSession()
	{
		FuseAPI.SessionStartReceived -= FuseSessionStarted;
	}


	static void FuseSessionStarted()
    {
		Debug.Log("ZalnoviaAnalytics[Fuse]: Session started.");
		FuseAPI.SetupPushNotifications(ZalnoviaAnalyticsTest.Get.m_sGoogleProjectId);
	}

    void Awake()
    {
        FuseAPI.GameConfigurationReceived += FuseGameDataReceived;
    }

    void FuseGameDataReceived()
    {
        Debug.Log("ZalnoviaAnalytics[Fuse]: Pre GetGameConfig" );
        m_fuseLatestABTestData = FuseAPI.GetGameConfig();
        Debug.Log("ZalnoviaAnalytics[Fuse]: Post GetGameConfig");

        Debug.Log("ZalnoviaAnalytics[Fuse]: config data:");
        foreach (var pair in m_fuseLatestABTestData)
        {
            ZalnoviaCore.Log("ZalnoviaAnalytics[Fuse]: " + pair.Key + "=" + pair.Value, true);
        }

        Debug.Log("ZalnoviaAnalytics[Fuse]: end config data");
    }
};
