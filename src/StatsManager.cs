/*
 * The player's named statistics: integer counters and a few strings that the game sets, increments
 * and reads by name. Each value is kept with the player's progress through ZalnoviaPlayerPrefs, and
 * every integer change raises UpdateInt with the stat's name and new value, which ObjectivesManager
 * listens to in order to move its objectives on.
 */
using System;

public class StatsManager : ZalnoviaSingleton<StatsManager>
{
	public class StatsEventArgs<T> : EventArgs
	{
		public string Key { get; private set; }
		public T Value { get; private set; }

		public StatsEventArgs(string sKey, T value)
		{
			Key = sKey;
			Value = value;
		}
	}

	const string k_sKeyPrefix = "Stat_";

	public event EventHandler<StatsEventArgs<int>> UpdateInt;

	public int GetInt(string sKey, int nDefault = 0)
	{
		return ZalnoviaPlayerPrefs.GetInt(k_sKeyPrefix + sKey, nDefault);
	}

	public void SetInt(string sKey, int nValue)
	{
		ZalnoviaPlayerPrefs.SetInt(k_sKeyPrefix + sKey, nValue);
		if (UpdateInt != null)
		{
			UpdateInt(this, new StatsEventArgs<int>(sKey, nValue));
		}
	}

	public void IncrementInt(string sKey, int nAmount = 1)
	{
		SetInt(sKey, GetInt(sKey) + nAmount);
	}

	public void SetString(string sKey, string sValue)
	{
		ZalnoviaPlayerPrefs.SetString(k_sKeyPrefix + sKey, sValue);
	}
}
