/*
 * Pools roadblocks and spike strips and places them on track tiles as a TileRandomiser reports
 * tile events. Awake builds one pool of four instances per obstacle type from prefabs loaded
 * through Resources; each object is saved and left inactive under an "Obstacles" root. When a tile
 * is approached, counters fed by ProgressionData decide how many obstacles of each type to place,
 * distinct random points on the tile are picked, and free pool instances are moved there. An
 * instance is free while its Tile is null, and deactivating it on tile unapproach or exit clears
 * the Tile so the slot can be reused.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class ObstaclesManager : MonoBehaviour
{
	/// <summary>
	/// Base pool slot. Tile records which tile holds the instance, and null marks it free for
	/// GetObstacleInstanceIndex.
	/// </summary>
	public class ObstacleInstance
	{
		private TrackTile m_tile = null;

		/// <summary>
		/// Deactivating clears the tile, which is what frees the slot. Activating leaves Tile as
		/// the placer set it.
		/// </summary>
		public virtual void SetActive(bool bActive)
		{
			if (!bActive)
			{
				m_tile = null;
			}
		}

		public TrackTile Tile
		{
			get { return m_tile; }
			set { m_tile = value; }
		}
	};

	public class RoadblockInstance : ObstacleInstance
	{
		private GameObject[] m_oVehicles = null;
		private GameObject[] m_oBarriers = null;

		/// <summary>
		/// Shows or hides every vehicle and barrier of the roadblock, including parts a
		/// partial-density placement left unused. The activeSelf checks skip calls for objects
		/// already in the wanted state.
		/// </summary>
		public override void SetActive(bool bActive)
		{
			base.SetActive(bActive);

			if (m_oVehicles != null)
			{
				int nNumVehicles = m_oVehicles.Length;
				for (int i = 0; i < nNumVehicles; i++)
				{
					if (m_oVehicles[i].activeSelf != bActive)
					{
						m_oVehicles[i].SetActive(bActive);
					}
				}
			}

			if (m_oBarriers != null)
			{
				int nNumBarriers = m_oBarriers.Length;
				for (int i = 0; i < nNumBarriers; i++)
				{
					if (m_oBarriers[i].activeSelf != bActive)
					{
						m_oBarriers[i].SetActive(bActive);
					}
				}
			}
		}

		public GameObject[] Vehicles
		{
			get { return m_oVehicles; }
			set { m_oVehicles = value; }
		}

		public GameObject[] Barriers
		{
			get { return m_oBarriers; }
			set { m_oBarriers = value; }
		}
	};

	public class SpikeStripInstance : ObstacleInstance
	{
		private GameObject m_oSpikeStrip = null;

		public override void SetActive(bool bActive)
		{
			base.SetActive(bActive);

			if ((m_oSpikeStrip != null) && (m_oSpikeStrip.activeSelf != bActive))
			{
				m_oSpikeStrip.SetActive(bActive);
			}
		}

		public GameObject SpikeStrip
		{
			get { return m_oSpikeStrip; }
			set { m_oSpikeStrip = value; }
		}
	};

	/// <summary>
	/// Each obstacle type gets four pooled instances, so at most four roadblocks and four spike
	/// strips can be out across all tiles at once.
	/// </summary>
	private const int k_nMaxNumInstancesPerPool = 4;
	/// <summary>
	/// Caps the obstacles of one type per tile and sizes m_nPickedObstaclePointIndices, which holds
	/// the points already picked on the current tile.
	/// </summary>
	private const int k_nMaxNumInstancesPerTile = 2;
	private const string k_sNoTrafficTag = "No Traffic";

	private static ObstaclesManager g_instance = null;

	public string m_sRoadblockBarrierPrefab;
	public string m_sRoadblockVehiclePrefab;
	public string m_sSpikeStripPrefab;

	public string m_sMaxWantedRoadblockBarrierPrefab;
	public string m_sMaxWantedRoadblockVehiclePrefab;
	public string m_sMaxWantedSpikeStripPrefab;

	private GameObject m_obstaclesRoot;
	private RoadblockInstance[] m_oRoadblockInstances;
	private SpikeStripInstance[] m_oSpikeStripInstances;

	/// <summary>
	/// Both pools share this array, with four plus four slots; roadblocks come first. It is scanned
	/// by the tile unapproach and exit handlers, and m_nAllObstacleCount counts the filled slots.
	/// </summary>
	private ObstacleInstance[] m_oAllObstacleInstances = null;
	private int m_nAllObstacleCount = 0;

	/// <summary>
	/// Fractional progress toward the next obstacle. Each tile entered adds the timeline frequency,
	/// and reaching 1 resets the counter to 0.
	/// </summary>
	private float m_fRoadblockTileCounter = 0;
	private float m_fSpikeStripTileCounter = 0;

	private int[] m_nPickedObstaclePointIndices = null;
	/// <summary>
	/// When true, approached tiles get no automatic obstacles, and placement is left to
	/// ManuallyPlaceRoadblocks and ManuallyPlaceSpikeStrips.
	/// </summary>
	private bool m_bManualPlacement = false;

	public bool m_bSyncWithProgressionData = true;

	public static ObstaclesManager Get
	{
		get { return g_instance; }
	}

	public static bool IsValid
	{
		get { return (g_instance != null); }
	}

	/// <summary>
	/// Calls to these helpers are removed at compile time unless OBSTACLESMANAGER_LOG is defined.
	/// </summary>
	[Conditional("OBSTACLESMANAGER_LOG")]
	private void ObstaclesManagerLog(string msg)
	{
		Debug.Log("ObstaclesManager: " + msg);
	}

	[Conditional("OBSTACLESMANAGER_LOG")]
	private void ObstaclesManagerLogWarning(string msg)
	{
		Debug.LogWarning("ObstaclesManager: " + msg);
	}

	[Conditional("OBSTACLESMANAGER_LOG")]
	private void ObstaclesManagerLogError(string msg)
	{
		Debug.LogError("ObstaclesManager: " + msg);
	}

	/// <summary>
	/// A second instance, and any instance in race mode, disables itself and returns before
	/// building pools. SetTileRandomiser and the manual placement methods check enabled, so a
	/// disabled manager never places obstacles.
	/// </summary>
	void Awake()
	{
		if (g_instance)
		{
			Debug.LogError("ERROR: More than one ObstaclesManager instance is not allowed.");
			enabled = false;
		}
		else
		{
			g_instance = this;
		}

		if (ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
		{
			enabled = false;
		}

		if (!enabled)
		{
			return;
		}

		m_obstaclesRoot = new GameObject("Obstacles");
		m_obstaclesRoot.transform.position = Vector3.zero;
		m_obstaclesRoot.transform.rotation = Quaternion.identity;

		m_nPickedObstaclePointIndices = new int[k_nMaxNumInstancesPerTile];
		m_oAllObstacleInstances = new ObstacleInstance[k_nMaxNumInstancesPerPool * 2];

		CreateRoadblockPool();
		CreateSpikeStripPool();
	}

	void Start()
	{
		// The counters are reset on progression time changes only when syncing with
		// ProgressionData.
		if (m_bSyncWithProgressionData && ProgressionData.IsValid)
		{
			ProgressionData.Get.ProgressionTimeChanged += OnProgressionTimeChanged;
		}
	}
	
	void OnDestroy()
	{
		if (g_instance == this)
		{
			g_instance = null;
		}
	}

	/// <summary>
	/// Chooses the max-wanted prefabs when that level is active. If either name is empty or fails
	/// to load, no roadblock pool is built and m_oRoadblockInstances stays null.
	/// </summary>
	private void CreateRoadblockPool()
	{
		string sRoadblockBarrierPrefab = m_sRoadblockBarrierPrefab;
		string sRoadblockVehiclePrefab = m_sRoadblockVehiclePrefab;

		if (ZalnoviaSingleton<GameManager>.Get.IsMaxWantedLevel)
		{
			sRoadblockBarrierPrefab = m_sMaxWantedRoadblockBarrierPrefab;
			sRoadblockVehiclePrefab = m_sMaxWantedRoadblockVehiclePrefab;
		}

		if (string.IsNullOrEmpty(sRoadblockBarrierPrefab) || string.IsNullOrEmpty(sRoadblockVehiclePrefab)) {
			return;
		}

		GameObject oRoadblockBarrierPrefab = Resources.Load(sRoadblockBarrierPrefab, typeof(GameObject)) as GameObject;
		GameObject oRoadblockVehiclePrefab = Resources.Load(sRoadblockVehiclePrefab, typeof(GameObject)) as GameObject;

		if ((oRoadblockBarrierPrefab == null) || (oRoadblockVehiclePrefab == null))
		{
			return;
		}

		m_oRoadblockInstances = new RoadblockInstance[k_nMaxNumInstancesPerPool];
		if (m_oRoadblockInstances == null)
		{
			return;
		}

		int nBarrierObstacleIndex = 0;
		int nVehicleObstacleIndex = 0;
		
		for (int i = 0; i < k_nMaxNumInstancesPerPool; i++)
		{
			RoadblockInstance oRoadblock = new RoadblockInstance();
			if (oRoadblock == null)
			{
				continue;
			}

			// Three barriers cover the barrier point plus the two inner vehicle points that take
			// barriers at partial density.
			const int k_nNumBarriersPerObstacle = 2 + 1;
			GameObject[] oBarriers = new GameObject[k_nNumBarriersPerObstacle];
			if (oBarriers != null)
			{
				for (int j = 0; j < k_nNumBarriersPerObstacle; j++)
				{
					oBarriers[j] = CreateObstacle(oRoadblockBarrierPrefab, nBarrierObstacleIndex++);
				}

				oRoadblock.Barriers = oBarriers;
			}

			// Each vehicle slot pairs with the vehicle point of the same index in PlaceRoadblock.
			const int k_nNumVehiclesPerObstacle = 4;
			GameObject[] oVehicles = new GameObject[k_nNumVehiclesPerObstacle];
			if (oVehicles != null)
			{
				for (int j = 0; j < k_nNumVehiclesPerObstacle; j++)
				{
					oVehicles[j] = CreateObstacle(oRoadblockVehiclePrefab, nVehicleObstacleIndex++);
				}

				oRoadblock.Vehicles = oVehicles;
			}

			// Roadblocks fill the shared array first, and spike strips follow from slot four.
			m_oAllObstacleInstances[m_nAllObstacleCount++] = oRoadblock;
			m_oRoadblockInstances[i] = oRoadblock;
		}
	}

	private void CreateSpikeStripPool()
	{
		string sSpikeStripPrefab = m_sSpikeStripPrefab;

		if (ZalnoviaSingleton<GameManager>.Get.IsMaxWantedLevel)
		{
			sSpikeStripPrefab = m_sMaxWantedSpikeStripPrefab;
		}

		if (string.IsNullOrEmpty(sSpikeStripPrefab))
		{
			return;
		}

		GameObject oSpikeStripPrefab = Resources.Load(sSpikeStripPrefab, typeof(GameObject)) as GameObject;

		if (oSpikeStripPrefab == null)
		{
			return;
		}

		m_oSpikeStripInstances = new SpikeStripInstance[k_nMaxNumInstancesPerPool];
		if (m_oSpikeStripInstances == null)
		{
			return;
		}

		int nSpikeStripObstacleIndex = 0;

		for (int i = 0; i < k_nMaxNumInstancesPerPool; i++)
		{
			SpikeStripInstance oSpikeStrip = new SpikeStripInstance();
			if (oSpikeStrip == null)
			{
				continue;
			}

			oSpikeStrip.SpikeStrip = CreateObstacle(oSpikeStripPrefab, nSpikeStripObstacleIndex++);

			m_oAllObstacleInstances[m_nAllObstacleCount++] = oSpikeStrip;
			m_oSpikeStripInstances[i] = oSpikeStrip;
		}
	}

	/// <summary>
	/// Instantiates at the origin under the Obstacles root and saves the object's state, which
	/// PlaceGameObject restores on each reuse. It then hides the object until it is placed, and
	/// returns null for a null prefab.
	/// </summary>
	private GameObject CreateObstacle(GameObject oObstaclePrefab, int nObstacleIndex)
	{
		GameObject oObstacle = null;

		if (oObstaclePrefab != null)
		{
			oObstacle = Instantiate(oObstaclePrefab, Vector3.zero, Quaternion.identity) as GameObject;

			if (oObstacle != null)
			{
				oObstacle.transform.parent = m_obstaclesRoot.transform;

				GameObjectRestoreBehaviour.SaveObjectState(oObstacle);

				oObstacle.SetActive(false);
			}
		}

		return oObstacle;
	}
	
	/// <summary>
	/// Hooks the tile events that drive placement and release. Without this call no obstacles are
	/// placed automatically.
	/// </summary>
	public void SetTileRandomiser(TileRandomiser randomiser)
    {
		if (!enabled)
        {
			return;
		}

		randomiser.TileApproached += OnTileApproached;
		randomiser.TileUnapproached += OnTileUnapproached;
		randomiser.TileAttached += OnTileAttached;
		randomiser.TileEntered += OnTileEntered;
		randomiser.TileExited += OnTileExited;
	}

	private void OnTileApproached(object sender, TileRandomiser.TileEventArgs args)
	{
		if (!m_bManualPlacement)
		{
			TrackTile oTile = args.Tile;

			ActivateRoadblock(oTile);
			ActivateSpikeStrip(oTile);
		}
	}

	/// <summary>
	/// Releases every obstacle on the tile leaving the approach range and hides its objects, so the
	/// pool slot can be reused.
	/// </summary>
	private void OnTileUnapproached(object sender, TileRandomiser.TileEventArgs args)
	{
		TrackTile oTile = args.Tile;

		int nNumObstacles = m_nAllObstacleCount;
		for (int i = 0; i < nNumObstacles; i++)
		{
			ObstacleInstance oObstacle = m_oAllObstacleInstances[i];
			if (oObstacle.Tile == oTile)
			{
				oObstacle.Tile = null;

				oObstacle.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A newly attached tile starts with all its roadblock no-traffic triggers off. PlaceRoadblock
	/// turns on the one at the chosen point.
	/// </summary>
	private void OnTileAttached(object sender, TileRandomiser.TileEventArgs args)
	{
		TrackTile oTile = args.Tile;

		int nNumRoadblockPoints = oTile.NumRoadblockPoints;
		if (nNumRoadblockPoints > 0)
		{
			for (int j = 0; j < nNumRoadblockPoints; j++)
			{
				SetNoTrafficTriggerActive(oTile.RoadblockPoints[j], false);
			}
		}
	}

	/// <summary>
	/// The counters advance on entry, while placement reads them on approach. The count for an
	/// approached tile therefore depends on how many tiles were entered before it.
	/// </summary>
	private void OnTileEntered(object sender, TileRandomiser.TileEventArgs args)
	{
		UpdateTileCounters();
	}

	/// <summary>
	/// Hides the obstacles, and SetActive(false) also clears their Tile, so the slots return to the
	/// pool.
	/// </summary>
	private void OnTileExited(object sender, TileRandomiser.TileEventArgs args)
	{
		TrackTile oTile = args.Tile;

		int nNumObstacles = m_nAllObstacleCount;
		for (int i = 0; i < nNumObstacles; i++)
		{
			ObstacleInstance oObstacle = m_oAllObstacleInstances[i];
			if (oObstacle.Tile == oTile)
			{
				oObstacle.SetActive(false);
			}
		}
	}

	private void OnProgressionTimeChanged(object sender, ProgressionData.ProgressionDataEventArgs args)
	{
		m_fRoadblockTileCounter = 0.0f;
		m_fSpikeStripTileCounter = 0.0f;
	}

	/// <summary>
	/// Example: with frequency 0.25 and a rank meeting the entry's required level, the counter goes
	/// 0.25, 0.5, 0.75, then reaches 1.0 and resets to 0. An entry above the player's rank leaves
	/// its counter untouched.
	/// </summary>
	private void UpdateTileCounters()
	{
		if (m_bSyncWithProgressionData && ProgressionData.IsValid)
		{
			int nPlayerLevel = ZalnoviaSingleton<GameManager>.Get.PlayerRank;

			ProgressionData.RoadblockEntry oRoadblockTimelineEntry = ProgressionData.Get.RoadblockTimelineEntry;
			if ((oRoadblockTimelineEntry != null) && (nPlayerLevel >= oRoadblockTimelineEntry.m_requiredPlayerLevel))
			{
				m_fRoadblockTileCounter += oRoadblockTimelineEntry.m_frequency;
				if (m_fRoadblockTileCounter >= 1.0f)
				{
					m_fRoadblockTileCounter = 0.0f;
				}
			}

			ProgressionData.SpikeStripEntry oSpikeStripTimelineEntry = ProgressionData.Get.SpikeStripTimelineEntry;
			if ((oSpikeStripTimelineEntry != null) && (nPlayerLevel >= oSpikeStripTimelineEntry.m_requiredPlayerLevel))
			{
				m_fSpikeStripTileCounter += oSpikeStripTimelineEntry.m_frequency;
				if (m_fSpikeStripTileCounter >= 1.0f)
				{
					m_fSpikeStripTileCounter = 0.0f;
				}
			}
		}
	}

	/// <summary>
	/// Without progression sync, each tile gets one full-density roadblock. With sync, the count is
	/// the integer part of counter plus frequency. With frequency 0.25, a counter of 0.75 gives
	/// (int)1.0 = 1 and a counter of 0.5 gives 0. A frequency of 2.5 gives 2 after the per-tile
	/// cap.
	/// </summary>
	private void GetRoadblockPlacementData(out int nNumRoadblocks, out bool bFullVehicleDensity)
	{
		if (m_bSyncWithProgressionData && ProgressionData.IsValid)
		{
			nNumRoadblocks = 0;
			bFullVehicleDensity = false;

			ProgressionData.RoadblockEntry oRoadblockTimelineEntry = ProgressionData.Get.RoadblockTimelineEntry;
			if ((oRoadblockTimelineEntry != null) && (ZalnoviaSingleton<GameManager>.Get.PlayerRank >= oRoadblockTimelineEntry.m_requiredPlayerLevel))
			{
				nNumRoadblocks = (int)(m_fRoadblockTileCounter + oRoadblockTimelineEntry.m_frequency);
				nNumRoadblocks = Mathf.Min(nNumRoadblocks, k_nMaxNumInstancesPerTile);

				bFullVehicleDensity = (oRoadblockTimelineEntry.m_vehicleDensity == ProgressionData.RoadblockEntry.EVehicleDensity.k_eFull);
			}
		}
		else
		{
			nNumRoadblocks = 1;
			bFullVehicleDensity = true;
		}

		nNumRoadblocks = Mathf.Min(nNumRoadblocks, k_nMaxNumInstancesPerTile);
	}

	/// <summary>
	/// Mirrors GetRoadblockPlacementData for spike strips, reporting full or half spike size from
	/// the timeline entry.
	/// </summary>
	private void GetSpikeStripPlacementData(out int nNumSpikeStrips, out bool bFullSpikeSize)
	{
		if (m_bSyncWithProgressionData && ProgressionData.IsValid)
		{
			nNumSpikeStrips = 0;
			bFullSpikeSize = false;

			ProgressionData.SpikeStripEntry oSpikeStripTimelineEntry = ProgressionData.Get.SpikeStripTimelineEntry;
			if ((oSpikeStripTimelineEntry != null) && (ZalnoviaSingleton<GameManager>.Get.PlayerRank >= oSpikeStripTimelineEntry.m_requiredPlayerLevel))
			{
				nNumSpikeStrips = (int)(m_fSpikeStripTileCounter + oSpikeStripTimelineEntry.m_frequency);
				nNumSpikeStrips = Mathf.Min(nNumSpikeStrips, k_nMaxNumInstancesPerTile);

				bFullSpikeSize = (oSpikeStripTimelineEntry.m_spikeSize == ProgressionData.SpikeStripEntry.ESpikeSize.k_eFull);
			}
		}
		else
		{
			nNumSpikeStrips = 1;
			bFullSpikeSize = true;
		}

		nNumSpikeStrips = Mathf.Min(nNumSpikeStrips, k_nMaxNumInstancesPerTile);
	}

	/// <summary>
	/// Picks a random point. If an earlier pick on this tile already took it, the method steps to
	/// the next index, wrapping at nMaxNumPointsToPick. Example: with 3 points and an earlier pick
	/// of 2, a random 2 steps to 3, wraps to 0, and returns 0. Callers clamp the count of picks to
	/// the point count, so a free index is reached within nMaxNumPointsToPick steps.
	/// </summary>
	private int GetUnusedPointIndex(int nThisPointIndex, int nMaxNumPointsToPick)
	{
		// The pick is stored in slot nThisPointIndex, so later picks for the same tile are
		// compared against it.
		m_nPickedObstaclePointIndices[nThisPointIndex] = UnityEngine.Random.Range(0, nMaxNumPointsToPick);

		for (int i = 0; i < nMaxNumPointsToPick; i++)
		{
			bool bDuplicatePoint = false;

			for (int j = 0; (j < nThisPointIndex) && !bDuplicatePoint; j++)
			{
				if (m_nPickedObstaclePointIndices[nThisPointIndex] == m_nPickedObstaclePointIndices[j])
				{
					bDuplicatePoint = true;
				}
			}

			if (bDuplicatePoint)
			{
				if (++m_nPickedObstaclePointIndices[nThisPointIndex] == nMaxNumPointsToPick)
				{
					m_nPickedObstaclePointIndices[nThisPointIndex] = 0;
				}
			}
			else
			{
				return m_nPickedObstaclePointIndices[nThisPointIndex];
			}
		}

		return -1;
	}

	private void ActivateRoadblock(TrackTile tile)
	{
		int nNumRoadblockPoints = tile.NumRoadblockPoints;
		if (nNumRoadblockPoints > 0)
		{
			int nNumRoadblocks;
			bool bFullVehicleDensity;

			GetRoadblockPlacementData(out nNumRoadblocks, out bFullVehicleDensity);

			// The count of roadblocks never exceeds the tile's points, so every pick can be
			// distinct.
			if (nNumRoadblocks > nNumRoadblockPoints)
			{
				nNumRoadblocks = nNumRoadblockPoints;
			}

			for (int i = 0; i < nNumRoadblocks; i++)
			{
				int nRoadblockPointIndex = GetUnusedPointIndex(i, nNumRoadblockPoints);

				// False means the pool has no free roadblock, so further picks would fail too.
				if (!PlaceRoadblock(tile, nRoadblockPointIndex, bFullVehicleDensity))
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Takes the first free roadblock and puts barrier 0 at the barrier point. It then fills the
	/// vehicle points, hands the vehicles to the barriers' explosion triggers, turns on the point's
	/// no-traffic trigger and claims the instance for the tile. Returns false only when the pool
	/// has no free roadblock.
	/// </summary>
	private bool PlaceRoadblock(TrackTile tile, int nRoadblockPointIndex, bool bFullVehicleDensity)
	{
		int nBarrierIndex = 0;

		RoadblockPoint oRoadblockPoint = tile.RoadblockPoints[nRoadblockPointIndex];

		int nRoadblockInstanceIndex = GetObstacleInstanceIndex(m_oRoadblockInstances, null);
		if (nRoadblockInstanceIndex == -1)
		{
			return false;
		}
		RoadblockInstance oSelectedRoadblock = m_oRoadblockInstances[nRoadblockInstanceIndex];

		Transform oBarrierPointTransform = oRoadblockPoint.m_roadblockBarrierPoint.transform;
		PlaceGameObject(oSelectedRoadblock.Barriers[nBarrierIndex++], oBarrierPointTransform.position, oBarrierPointTransform.rotation);

		int nNumVehiclePoints = oRoadblockPoint.m_roadblockVehiclePoints.Length;
		for (int i = 0; i < nNumVehiclePoints; i++)
		{
			if (oRoadblockPoint.m_roadblockVehiclePoints[i] != null)
			{
				Transform oVehiclePointTransform = oRoadblockPoint.m_roadblockVehiclePoints[i].transform;

				bool isVehiclePoint = true;
				// At partial density only the first and last vehicle points get vehicles. Each
				// inner point gets the next barrier turned 90 degrees about Y; with four points,
				// points 1 and 2 take barriers 1 and 2.
				if ( !bFullVehicleDensity && (i > 0) && (i < (nNumVehiclePoints - 1)) )
				{
					isVehiclePoint = false;
				}
				
				if (isVehiclePoint)
				{
					PlaceGameObject(oSelectedRoadblock.Vehicles[i], oVehiclePointTransform.position, oVehiclePointTransform.rotation);
				}
				else 
				{
					Quaternion qRot = oVehiclePointTransform.rotation * Quaternion.Euler(0.0f, 90.0f, 0.0f);
					PlaceGameObject(oSelectedRoadblock.Barriers[nBarrierIndex++], oVehiclePointTransform.position, qRot);
				}
			}
		}

		// Barriers are placed from slot 0 upward, so the first inactive one marks the end of those
		// in use. Only placed barriers get the vehicle list.
		int nNumBarriers = oSelectedRoadblock.Barriers.Length;
		for (int i = 0; i < nNumBarriers; i++)
		{
			if (!oSelectedRoadblock.Barriers[i].activeSelf)
			{
				break;
			}

			VehicleTriggerExplosion oVehicleTriggerExplosion = oSelectedRoadblock.Barriers[i].GetComponent<VehicleTriggerExplosion>();
			if (oVehicleTriggerExplosion != null)
			{
				oVehicleTriggerExplosion.UpdateVehicleDamageControllers(oSelectedRoadblock.Vehicles, nNumVehiclePoints);
			}
		}

		const bool k_bActive = true;

		SetNoTrafficTriggerActive(oRoadblockPoint, k_bActive);

		oSelectedRoadblock.Tile = tile;

		return true;
	}

	/// <summary>
	/// Same flow as ActivateRoadblock, drawing on the spike strip points and pool.
	/// </summary>
	private void ActivateSpikeStrip(TrackTile tile)
	{
		int nNumSpikeStripPoints = tile.NumSpikeStripPoints;
		if (nNumSpikeStripPoints > 0)
		{
			int nNumSpikeStrips;
			bool bFullSpikeSize;

			GetSpikeStripPlacementData(out nNumSpikeStrips, out bFullSpikeSize);

			if (nNumSpikeStrips > nNumSpikeStripPoints)
			{
				nNumSpikeStrips = nNumSpikeStripPoints;
			}

			for (int i = 0; i < nNumSpikeStrips; i++)
			{
				int nSpikeStripPointIndex = GetUnusedPointIndex(i, nNumSpikeStripPoints);

				if (!PlaceSpikeStrip(tile, nSpikeStripPointIndex, bFullSpikeSize))
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Takes the first free spike strip, places it at the point, and sets the trigger's length from
	/// the point's full or half size before claiming it for the tile.
	/// </summary>
	private bool PlaceSpikeStrip(TrackTile tile, int nSpikeStripPointIndex, bool bFullSpikeSize)
	{
		SpikeStripPoint oSpikeStripPoint = tile.SpikeStripPoints[nSpikeStripPointIndex];

		int nSpikeStripInstanceIndex = GetObstacleInstanceIndex(m_oSpikeStripInstances, null);
		if (nSpikeStripInstanceIndex == -1)
		{
			return false;
		}
		SpikeStripInstance oSelectedSpikeStrip = m_oSpikeStripInstances[nSpikeStripInstanceIndex];

		Transform oSpikeStripPointTransform = oSpikeStripPoint.transform;
		PlaceGameObject(oSelectedSpikeStrip.SpikeStrip, oSpikeStripPointTransform.position, oSpikeStripPointTransform.rotation);

		SpikeStripTrigger spikeStripTrigger = oSelectedSpikeStrip.SpikeStrip.GetComponent<SpikeStripTrigger>();
		if(spikeStripTrigger != null)
		{
			if(bFullSpikeSize)
			{
				spikeStripTrigger.m_fSpikeStripLength = oSpikeStripPoint.m_fFullSpikeSize;
			}
			else
			{
				spikeStripTrigger.m_fSpikeStripLength = oSpikeStripPoint.m_fHalfSpikeSize;
			}
		}

		oSelectedSpikeStrip.Tile = tile;

		return true;
	}

	/// <summary>
	/// Uses the point's own trigger object if one is set, moving it onto layer 25. Otherwise it
	/// toggles the first child of the scene parent tagged "No Traffic".
	/// </summary>
	private void SetNoTrafficTriggerActive(RoadblockPoint oRoadblockPoint, bool bActive)
	{
		GameObject oNoTrafficTriggerGO = oRoadblockPoint.m_noTrafficTrigger;

		if (oNoTrafficTriggerGO != null)
		{
			if (oNoTrafficTriggerGO.layer != 25)
			{
				oNoTrafficTriggerGO.layer = 25;
			}

			oNoTrafficTriggerGO.SetActive(bActive);
		}
		else
		{
			int nNumSceneParentChildren = oRoadblockPoint.m_roadblockSceneParent.childCount;
			for (int i = 0; i < nNumSceneParentChildren; i++)
			{
				Transform oTriggerTransform = oRoadblockPoint.m_roadblockSceneParent.GetChild(i);

				if (oTriggerTransform.CompareTag(k_sNoTrafficTag))
				{
					if (oTriggerTransform.gameObject.activeSelf != bActive)
					{
						oTriggerTransform.gameObject.SetActive(bActive);
					}

					break;
				}
			}
		}
	}

	/// <summary>
	/// Activates the object, restores the state saved at creation, then applies the pose last, so
	/// the placement is what remains.
	/// </summary>
	private void PlaceGameObject(GameObject oGameObject, Vector3 vPosition, Quaternion qRotation)
	{
		if (!oGameObject.activeSelf)
		{
			oGameObject.SetActive(true);
		}

		GameObjectRestoreBehaviour.RestoreObjectState(oGameObject);

		oGameObject.transform.position = vPosition;
		oGameObject.transform.rotation = qRotation;
    }

	/// <summary>
	/// Returns the first slot whose Tile matches; passing null finds a free instance. The scan
	/// covers exactly the pool size of four.
	/// </summary>
	private int GetObstacleInstanceIndex(ObstacleInstance[] oObstacles, TrackTile tile)
	{
		for (int i = 0; i < k_nMaxNumInstancesPerPool; i++)
		{
			if (oObstacles[i].Tile == tile)
			{
				return i;
			}
		}

		return -1;
	}
	
	public RoadblockInstance[] RoadblockInstances
	{
		get { return m_oRoadblockInstances; }
	}
	
	public SpikeStripInstance[] SpikeStripInstances
	{
		get { return m_oSpikeStripInstances; }
	}

	/// <summary>
	/// Places roadblocks at full density at the given point indices, used as passed. Placement
	/// stops at the first pool miss.
	/// </summary>
	public void ManuallyPlaceRoadblocks(TrackTile tile, int[] roadblockPointIndices)
	{
		if (!enabled)
		{
			return;
		}

		if (roadblockPointIndices == null)
		{
			return;
		}

		int length = roadblockPointIndices.Length;
		for (int i = 0; i < length; i++)
		{
			if (!PlaceRoadblock(tile, roadblockPointIndices[i], true))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Same as ManuallyPlaceRoadblocks, using the full spike size.
	/// </summary>
	public void ManuallyPlaceSpikeStrips(TrackTile tile, int[] spikeStripPointIndices)
	{
		if (!enabled)
		{
			return;
		}

		if (spikeStripPointIndices == null)
		{
			return;
		}

		int length = spikeStripPointIndices.Length;
		for (int i = 0; i < length; i++)
		{
			if (!PlaceSpikeStrip(tile, spikeStripPointIndices[i], true))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Blocks only automatic placement on approach. Unapproach and exit still release manually
	/// placed obstacles.
	/// </summary>
	public bool EnableManualPlacement
	{
		get { return m_bManualPlacement; }
		set { m_bManualPlacement = value; }
	}
}
