/*
 * The maker's core helpers: logging, the device identifier, and localised strings. Each sheet is a
 * plain text table shipped with the game (Resources/Localisation/<sheet>.txt), one "KEY<tab>text"
 * a line, with \n standing for a line break. A key not found gives the key itself.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ZalnoviaCore
{
	const string k_sLocalisationFolder = "Localisation/";

	static Dictionary<string, Dictionary<string, string>> ms_sheets = new Dictionary<string, Dictionary<string, string>>();

	public static void Log(string sMessage, bool bForce = false)
	{
		Debug.Log(sMessage);
	}

	public static void DebugLog(string sMessage)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(sMessage);
		}
	}

	public static string DeviceIdentifier()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static string Localise(string sKey, string sSheet)
	{
		if (sKey == null)
		{
			return string.Empty;
		}
		string sText;
		if (sSheet != null)
		{
			if (GetSheet(sSheet).TryGetValue(sKey, out sText))
			{
				return sText;
			}
		}
		else
		{
			foreach (Dictionary<string, string> sheet in ms_sheets.Values)
			{
				if (sheet.TryGetValue(sKey, out sText))
				{
					return sText;
				}
			}
		}
		return sKey;
	}

	static Dictionary<string, string> GetSheet(string sSheet)
	{
		Dictionary<string, string> sheet;
		if (!ms_sheets.TryGetValue(sSheet, out sheet))
		{
			sheet = new Dictionary<string, string>();
			TextAsset oText = Resources.Load(k_sLocalisationFolder + sSheet, typeof(TextAsset)) as TextAsset;
			if (oText != null)
			{
				foreach (string sLine in oText.text.Split('\n'))
				{
					int nTab = sLine.IndexOf('\t');
					if (nTab > 0)
					{
						sheet[sLine.Substring(0, nTab)] = sLine.Substring(nTab + 1).TrimEnd('\r').Replace("\\n", "\n");
					}
				}
			}
			ms_sheets.Add(sSheet, sheet);
		}
		return sheet;
	}
}
