// Stand-in for the Zalnovia analytics service. Nothing is sent: each event, screen and mission
// start/stop is recorded in `events` and logged. A/B test attributes are the ones held in
// `abTestAttributes` (none by default), else the default the caller passes.
using System.Collections.Generic;
using UnityEngine;

public class ZalnoviaAnalytics : MonoBehaviour
{
	public enum EAnalyticsProvider { k_eAll }

	public readonly List<string> events = new List<string>();
	public readonly Dictionary<string, string> abTestAttributes = new Dictionary<string, string>();

	public static ZalnoviaAnalytics Get { get { return ZalnoviaService.Find<ZalnoviaAnalytics>(); } }

	public static void Log(string sEvent, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eAll)
	{
		Log(sEvent, null, eProvider);
	}

	public static void Log(string sEvent, Dictionary<string, string> parameters, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eAll)
	{
		string sEntry = sEvent;
		if (parameters != null)
		{
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				sEntry += " " + pair.Key + "=" + pair.Value;
			}
		}
		Get.Record(sEntry);
	}

	public static string GetABTestAttributeString(string sKey, string sDefault, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eAll)
	{
		string sValue;
		return Get.abTestAttributes.TryGetValue(sKey, out sValue) ? sValue : sDefault;
	}

	public void LogScreen(string sScreen, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eAll)
	{
		Record("Screen." + sScreen);
	}

	public void StartMission()
	{
		Record("MissionStart");
	}

	public void StopMission()
	{
		Record("MissionStop");
	}

	void Record(string sEntry)
	{
		events.Add(sEntry);
		Debug.Log("Analytics: " + sEntry);
	}
}
