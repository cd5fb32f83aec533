/*
 * Named time periods for content that is only on for a while (seasonal prop swaps, shop offers).
 * The periods ship with the game in Resources/TimedContent.txt, one "name<tab>start<tab>end" a
 * line with the times as yyyy-MM-dd HH:mm in UTC; lines starting with # are comments.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TimedContentManager : ZalnoviaSingleton<TimedContentManager>
{
	const string k_sDataPath = "TimedContent";
	const string k_sTimeFormat = "yyyy-MM-dd HH:mm";

	class TimePeriod
	{
		public DateTime m_start;
		public DateTime m_end;
	}

	Dictionary<string, TimePeriod> m_periods = null;

	public bool IsWithinTimePeriod(string sPeriodName)
	{
		TimePeriod period = FindPeriod(sPeriodName);
		DateTime now = DateTime.UtcNow;
		return period != null && now >= period.m_start && now < period.m_end;
	}

	/// <summary>
	/// Time left until the period ends; zero for a period that has ended or is unknown.
	/// </summary>
	public TimeSpan GetRemainingTime(string sPeriodName)
	{
		TimePeriod period = FindPeriod(sPeriodName);
		if (period == null || DateTime.UtcNow >= period.m_end)
		{
			return TimeSpan.Zero;
		}
		return period.m_end - DateTime.UtcNow;
	}

	TimePeriod FindPeriod(string sPeriodName)
	{
		if (m_periods == null)
		{
			m_periods = new Dictionary<string, TimePeriod>();
			TextAsset oData = Resources.Load(k_sDataPath, typeof(TextAsset)) as TextAsset;
			if (oData != null)
			{
				foreach (string sLine in oData.text.Split('\n'))
				{
					string[] fields = sLine.Trim().Split('\t');
					if (fields.Length < 3 || fields[0].StartsWith("#"))
					{
						continue;
					}
					TimePeriod period = new TimePeriod();
					period.m_start = DateTime.ParseExact(fields[1], k_sTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
					period.m_end = DateTime.ParseExact(fields[2], k_sTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
					m_periods[fields[0]] = period;
				}
			}
		}
		TimePeriod found;
		m_periods.TryGetValue(sPeriodName, out found);
		return found;
	}
}
