/*
 * The design data for how a run gets harder: timelines, by seconds of progression, of the cop
 * attackers (wave size, spawn delays, hover times), which attacker prefab to use (at the maximum
 * wanted level, the max-wanted ones), and how often SWAT cars, choppers, roadblocks and spike
 * strips come, each with the player level (and car tier) they need. Progression time runs while
 * started and is paused for river crossings; moving to another timeline entry, or setting the
 * time, raises ProgressionTimeChanged. The data ships in Resources/ProgressionData.txt (format in
 * that file). One lives in each game level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Singleton per level: Awake registers this as the instance and loads the data, and OnDestroy
/// clears the instance only if it still points here, so a newer level's instance is kept.
/// </summary>
public class ProgressionData : MonoBehaviour
{
	const string k_sDataPath = "ProgressionData";

	public class ProgressionDataEventArgs : EventArgs
	{
	}

	/// <summary>
	/// CountReached counts only the leading run of entries whose time has been reached. An entry
	/// listed after a later-timed one is therefore not reached until that one is.
	/// </summary>
	public class TimelineEntry
	{
		public float m_fTime;
	}

	public class AttackerEntry : TimelineEntry
	{
		public int m_waveSize;
		public float m_minSpawnDelay;
		public float m_maxSpawnDelay;
		public float m_attackHoverTime;
		public float m_approachHoverTime;
		public float m_attackSignalTime;
	}

	public class AttackerPrefabEntry : TimelineEntry
	{
		public int m_requiredPlayerLevel;
		public string m_sPlayerVehiclePrefabToMatch;
		public string m_sPrefabName;

		/// <summary>
		/// The attacker prefab for a player of this rank in this vehicle, or null when the entry
		/// does not apply to them.
		/// </summary>
		public string GetPrefabName(int nPlayerRank, string sPlayerVehiclePrefab)
		{
			// An empty or null vehicle match accepts any vehicle. For example, an entry needing
			// level 3 returns null for a rank-2 player whatever car they drive.
			if (nPlayerRank < m_requiredPlayerLevel ||
				(!string.IsNullOrEmpty(m_sPlayerVehiclePrefabToMatch) && m_sPlayerVehiclePrefabToMatch != sPlayerVehiclePrefab))
			{
				return null;
			}
			return m_sPrefabName;
		}
	}

	public class SWATAttackerEntry : TimelineEntry
	{
		public int m_requiredPlayerLevel;
		public int m_requiredCarTier;
		public float m_frequency;
		public float m_attackSignalTime;
		public float m_attackHoverTime;
		public float m_approachHoverTime;
	}

	public class ChopperAttackerEntry : TimelineEntry
	{
		public int m_requiredPlayerLevel;
		public int m_requiredCarTier;
		public float m_frequency;
	}

	public class RoadblockEntry : TimelineEntry
	{
		public enum EVehicleDensity
		{
			k_eSparse,
			k_eFull
		}

		public int m_requiredPlayerLevel;
		public float m_frequency;
		public EVehicleDensity m_vehicleDensity;
	}

	public class SpikeStripEntry : TimelineEntry
	{
		public enum ESpikeSize
		{
			k_eHalf,
			k_eFull
		}

		public int m_requiredPlayerLevel;
		public float m_frequency;
		public ESpikeSize m_spikeSize;
	}

	static ProgressionData ms_instance = null;

	AttackerEntry[] m_attackerTimeline;
	AttackerPrefabEntry[] m_attackerPrefabTimeline;
	SWATAttackerEntry[] m_swatAttackerTimeline;
	ChopperAttackerEntry[] m_chopperAttackerTimeline;
	RoadblockEntry[] m_roadblockTimeline;
	SpikeStripEntry[] m_spikeStripTimeline;

	float m_fProgressionTime = 0.0f;
	bool m_bRunning = false;
	/// <summary>
	/// Sum of reached entries across all six timelines, kept only to notice change. For example,
	/// with attacker entries at 0 and 30 and a SWAT entry at 60, it is 2 at 45 seconds and 3 from
	/// 60 seconds.
	/// </summary>
	int m_nEntriesReached = 0;

	public event EventHandler<ProgressionDataEventArgs> ProgressionTimeChanged;

	public static ProgressionData Get { get { return ms_instance; } }
	public static bool IsValid { get { return ms_instance != null; } }

	public AttackerEntry[] AttackerTimeline { get { return m_attackerTimeline; } }
	public AttackerPrefabEntry[] AttackerPrefabTimeline { get { return m_attackerPrefabTimeline; } }
	public AttackerEntry AttackerTimelineEntry { get { return CurrentEntry(m_attackerTimeline); } }
	public AttackerPrefabEntry AttackerPrefabTimelineEntry { get { return CurrentEntry(m_attackerPrefabTimeline); } }
	public SWATAttackerEntry SWATAttackerTimelineEntry { get { return CurrentEntry(m_swatAttackerTimeline); } }
	public ChopperAttackerEntry ChopperAttackerTimelineEntry { get { return CurrentEntry(m_chopperAttackerTimeline); } }
	public RoadblockEntry RoadblockTimelineEntry { get { return CurrentEntry(m_roadblockTimeline); } }
	public SpikeStripEntry SpikeStripTimelineEntry { get { return CurrentEntry(m_spikeStripTimeline); } }

	public float ProgressionTime
	{
		get { return m_fProgressionTime; }
		set
		{
			// Setting the time recounts first, so Update does not raise the event again for the
			// same entries. The event is raised even when no entry changed, and moving the time
			// backwards lowers the count.
			m_fProgressionTime = value;
			m_nEntriesReached = CountEntriesReached();
			RaiseProgressionTimeChanged();
		}
	}

	void Awake()
	{
		ms_instance = this;
		// Load must run before counting, because CountReached reads the arrays Load fills. Entries
		// at time 0 count as reached here without the event being raised.
		Load();
		m_nEntriesReached = CountEntriesReached();
	}

	void OnDestroy()
	{
		if (ms_instance == this)
		{
			ms_instance = null;
		}
	}

	public void StartProgression()
	{
		m_bRunning = true;
	}

	public void PauseProgression()
	{
		m_bRunning = false;
	}

	void Update()
	{
		if (m_bRunning)
		{
			// Time.deltaTime is scaled time, so progression does not advance while the time scale
			// is zero.
			m_fProgressionTime += Time.deltaTime;
			int nEntriesReached = CountEntriesReached();
			// Comparing totals means at most one event per frame, even if several timelines reach
			// an entry in the same frame.
			if (nEntriesReached != m_nEntriesReached)
			{
				m_nEntriesReached = nEntriesReached;
				RaiseProgressionTimeChanged();
			}
		}
	}

	void RaiseProgressionTimeChanged()
	{
		// There may be no subscribers, in which case the event field is null.
		if (ProgressionTimeChanged != null)
		{
			ProgressionTimeChanged(this, new ProgressionDataEventArgs());
		}
	}

	int CountEntriesReached()
	{
		return CountReached(m_attackerTimeline) + CountReached(m_attackerPrefabTimeline) + CountReached(m_swatAttackerTimeline) +
			CountReached(m_chopperAttackerTimeline) + CountReached(m_roadblockTimeline) + CountReached(m_spikeStripTimeline);
	}

	int CountReached<T>(T[] timeline) where T : TimelineEntry
	{
		int nCount = 0;
		while (nCount < timeline.Length && timeline[nCount].m_fTime <= m_fProgressionTime)
		{
			++nCount;
		}
		return nCount;
	}

	/// <summary>
	/// The last entry whose time has been reached, or null before the first.
	/// </summary>
	T CurrentEntry<T>(T[] timeline) where T : TimelineEntry
	{
		// For example, with entry times 0, 30 and 60, at 45 seconds the count is 2 and the entry
		// at 30 is returned.
		int nReached = CountReached(timeline);
		return nReached > 0 ? timeline[nReached - 1] : null;
	}

	void Load()
	{
		List<AttackerEntry> attackers = new List<AttackerEntry>();
		List<AttackerPrefabEntry> prefabs = new List<AttackerPrefabEntry>();
		List<SWATAttackerEntry> swats = new List<SWATAttackerEntry>();
		List<ChopperAttackerEntry> choppers = new List<ChopperAttackerEntry>();
		List<RoadblockEntry> roadblocks = new List<RoadblockEntry>();
		List<SpikeStripEntry> spikeStrips = new List<SpikeStripEntry>();

		// The wanted level is read once at load, so only the state at Awake decides which prefab
		// lines are kept.
		bool bMaxWanted = ZalnoviaSingleton<GameManager>.Exists && ZalnoviaSingleton<GameManager>.Get.IsMaxWantedLevel;
		TextAsset oData = Resources.Load(k_sDataPath, typeof(TextAsset)) as TextAsset;
		string[] lines = (oData != null) ? oData.text.Split('\n') : new string[0];
		foreach (string sLine in lines)
		{
			// Fields are split on spaces and tabs. Blank lines, lines with one field and lines
			// whose first field starts with # are skipped, and unknown keywords fall through the
			// switch unread.
			string[] f = sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (f.Length < 2 || f[0].StartsWith("#"))
			{
				continue;
			}
			// Field 1 is the entry's time for every keyword. The remaining fields are read by
			// position and differ per keyword.
			float fTime = Float(f[1]);
			switch (f[0])
			{
				case "attacker":
					attackers.Add(new AttackerEntry { m_fTime = fTime, m_waveSize = int.Parse(f[2]), m_minSpawnDelay = Float(f[3]), m_maxSpawnDelay = Float(f[4]),
						m_attackHoverTime = Float(f[5]), m_approachHoverTime = Float(f[6]), m_attackSignalTime = Float(f[7]) });
					break;
				case "prefab":
				case "maxwanted":
					// At the maximum wanted level the max-wanted prefabs stand in for the others.
					if ((f[0] == "maxwanted") != bMaxWanted)
					{
						break;
					}
					prefabs.Add(new AttackerPrefabEntry { m_fTime = fTime, m_requiredPlayerLevel = int.Parse(f[2]),
						m_sPlayerVehiclePrefabToMatch = (f[3] == "-") ? null : f[3], m_sPrefabName = f[4] });
					break;
				case "swat":
					swats.Add(new SWATAttackerEntry { m_fTime = fTime, m_requiredPlayerLevel = int.Parse(f[2]), m_requiredCarTier = int.Parse(f[3]), m_frequency = Float(f[4]),
						m_attackSignalTime = Float(f[5]), m_attackHoverTime = Float(f[6]), m_approachHoverTime = Float(f[7]) });
					break;
				case "chopper":
					choppers.Add(new ChopperAttackerEntry { m_fTime = fTime, m_requiredPlayerLevel = int.Parse(f[2]), m_requiredCarTier = int.Parse(f[3]), m_frequency = Float(f[4]) });
					break;
				case "roadblock":
					roadblocks.Add(new RoadblockEntry { m_fTime = fTime, m_requiredPlayerLevel = int.Parse(f[2]), m_frequency = Float(f[3]),
						m_vehicleDensity = (f[4] == "full") ? RoadblockEntry.EVehicleDensity.k_eFull : RoadblockEntry.EVehicleDensity.k_eSparse });
					break;
				case "spikes":
					spikeStrips.Add(new SpikeStripEntry { m_fTime = fTime, m_requiredPlayerLevel = int.Parse(f[2]), m_frequency = Float(f[3]),
						m_spikeSize = (f[4] == "full") ? SpikeStripEntry.ESpikeSize.k_eFull : SpikeStripEntry.ESpikeSize.k_eHalf });
					break;
			}
		}
		// Each array keeps file order, which CountReached treats as time order.
		m_attackerTimeline = attackers.ToArray();
		m_attackerPrefabTimeline = prefabs.ToArray();
		m_swatAttackerTimeline = swats.ToArray();
		m_chopperAttackerTimeline = choppers.ToArray();
		m_roadblockTimeline = roadblocks.ToArray();
		m_spikeStripTimeline = spikeStrips.ToArray();
	}

	static float Float(string s)
	{
		// Parsing with the invariant culture means the decimal point is '.' whatever the device's
		// locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
