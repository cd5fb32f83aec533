/*
 * The game's saved settings, with Prefs' own API: each value is kept by Prefs and saved to disk
 * when it is set.
 */
public static class ZalnoviaPlayerPrefs
{
	public static int GetInt(string sKey, int nDefault = 0)
	{
		return Prefs.Get.GetInt(sKey, nDefault);
	}

	public static void SetInt(string sKey, int nValue)
	{
		Prefs.Get.SetInt(sKey, nValue);
		Prefs.Get.Save();
	}

	public static string GetString(string sKey, string sDefault = "")
	{
		return Prefs.Get.GetString(sKey, sDefault);
	}

	public static void SetString(string sKey, string sValue)
	{
		Prefs.Get.SetString(sKey, sValue);
		Prefs.Get.Save();
	}
}
