#define TILESET_LOG
using System;
using UnityEngine;
using System.Collections;

public class TileSet : MonoBehaviour
{	
	public class TileSetEventArgs : EventArgs
	{
		private TileSet	m_tileSet;
		private TrackTile m_tile;
		
		public TileSetEventArgs(TileSet tileSet, TrackTile tile = null)
		{
			m_tileSet = tileSet;
			m_tile = tile;
		}

		public TileSet TileSet
		{
			get { return m_tileSet; }
		}

		public TrackTile Tile
		{
			get { return m_tile; }
		}
	}

	public enum LightmapExport
	{
		k_eNone,
		k_eExportAndRemove,
		k_eExportOnly
	}

	public enum PropLoadType
	{
		k_eStreamed,
		k_eLocal,
		k_ePropManager
	}

	public const int k_nMaxTiles = 13;

	public TrackTile[]				m_tiles;
	public TrackTile.ETileType		m_type;
	public GameObject[] 			m_trafficPrefabs;
	public LightmapExport			m_exportLightmaps;
	public int						m_nNumDynamicTiles;
	public int[]					m_tileSceneIndices;
	public GameObject[]				m_propPrefabs;
	public PropLoadType				m_propLoadType;

	public PropPool[]				m_propPools;
	public int[]					m_propPoolSizes;
	public ObjectPool[]				m_trafficPools;
	public int						m_nNumSubScenes;
	public int						m_nMinTilesForTransition = 3;
	public int						m_nMaxTilesForTransition = 5;
	public int						m_nTrafficPoolSize = 8;
	public int						m_nNumBaseLightmaps = 4;
	public float					m_fPropPoolTrimRatio = 0.75f;
	public int						m_nPropPoolTrimThreshold = 10;

	private	int						m_nNumActiveTiles;
	private	bool					m_bIsLoading;
	private bool					m_bIsUnloading;
	private bool					m_bTileRegistered;
	private int						m_nNumLoadedTiles;
	private TrafficFactory			m_trafficFactory;
	private int						m_nStreamingPool;
	private PremadeTrack			m_track;
	private bool					m_bMainLoadComplete;
	
	public event EventHandler<TileSetEventArgs> TileAdded;

	private static TrackTile		ms_loadingTile = null;

	[System.Diagnostics.Conditional("TILESET_LOG")]
	private void TileSetLog(string msg)
	{
		#if TILESET_LOG
		Debug.Log("TileSet: " + msg);
		#endif
	}
	
	public int NumActiveTiles
	{
		get { return m_nNumActiveTiles; }
	}

	public bool HasStaticTiles
	{
		get { return m_nNumDynamicTiles != m_tiles.Length; }
	}

	public bool HasDynamicTiles
	{
		get { return m_nNumDynamicTiles != 0; }
	}

	public bool IsFullyLoaded
	{
		get { return m_nNumLoadedTiles == ((m_track != null) ? m_track.NumTiles : m_tiles.Length); }
	}

	public TrackTile[] Tiles
	{
		get { return m_tiles; }
	}

	public TrackTile.ETileType Type
	{
		get { return m_type; }
	}

	public int NumLoadedTiles
	{
		get { return m_nNumLoadedTiles; }
	}

	public string ID
	{
		get { return gameObject.name; }
	}

	public bool IsLoading
	{
		get { return m_bIsLoading; }
	}

	public bool IsMainLoadComplete
	{
		get { return m_bMainLoadComplete; }
	}

	public bool IsUnloading
	{
		get { return m_bIsUnloading; }
	}

	public int SourceIndex
	{
		get;
		set;
	}

	public int MinTilesForTransition
	{
		get { return m_nMinTilesForTransition; }
	}

	public int MaxTilesForTransition
	{
		get { return m_nMaxTilesForTransition; }
	}

	public TrafficFactory TrafficFactory
	{
		get { return m_trafficFactory; }
	}

	public static TrackTile LoadingTile
	{
		get { return ms_loadingTile; }
		set { ms_loadingTile = value; }
	}

	private void Awake()
	{
		m_nNumActiveTiles = 0;
		m_nStreamingPool = -1;
		m_bIsUnloading = false;
		m_bMainLoadComplete = false;
		
		m_nNumLoadedTiles = m_tiles.Length - m_nNumDynamicTiles;

		if ((LevelManager.Get != null) && (LevelManager.State != LevelManager.ELevelState.k_eExit))
		{
			if (HasStaticTiles)
			{
				foreach (TrackTile tile in m_tiles)
                {
                    if( tile != null )
					    tile.AddedToScene();
				}
			}
			
			TileSetStreamer streamer = TileSetStreamer.Get;
			if (streamer != null)
				streamer.RegisterTileSet(this);
			
			if ((ZalnoviaSingleton<GameManager>.Get.CurrentLevelType == GameManager.ELevelType.k_eAsyncRace) || (ZalnoviaSingleton<GameManager>.Get.CurrentLevelType == GameManager.ELevelType.k_eRace))
			{
				m_track = ZalnoviaSingleton<GameManager>.Get.RaceTrack;
			}

			StartCoroutine(LoadCoroutine());
		}
	}

	public void OnUnload()
	{
		m_bIsUnloading = true;
		
		for (int i=0;i<m_propPools.Length;i++)
		{
			if (!m_propPools[i].IsSwapPool)
			{
				m_propPools[i].ReleaseOverflow();
			}
		}
	}

	private void OnDestroy()
	{
		m_bIsUnloading = false;
	}

	public void RegisterPropPool(PropPool pool)
	{
		Transform parent = transform;
		pool.transform.parent = parent;
		m_propPools[pool.m_nIndex] = pool;
	}

	public GameObject AllocProp(int nPrefabIndex)
	{
		GameObject prop = m_propPools[nPrefabIndex].Alloc();
		if (prop == null)
		{
			Debug.LogWarning("Prop pool for tileset " + ID + " index " + nPrefabIndex + " exhausted! Using overflow");
			GameObject prefab = m_propPools[nPrefabIndex].IsSwapPool ? m_propPools[nPrefabIndex].m_swapPrefab : m_propPrefabs[nPrefabIndex];
			prop = Instantiate(prefab) as GameObject;
			GameObjectRestoreBehaviour.SaveObjectState(prop);
		}
		return prop;
	}

	public void FreeProp(GameObject prop, int nPrefabIndex)
	{
		m_propPools[nPrefabIndex].Free(prop);
	}

	public bool IsPropSwapped(int nPrefabIndex)
	{
		return m_propPools[nPrefabIndex].IsSwapPool;
	}

	private void Start()
	{
	}
	
	private void Update()
	{
	}

	public void IncActiveTiles()
	{
		m_nNumActiveTiles++;
	}

	public void DecActiveTiles()
	{
		m_nNumActiveTiles--;
	}

	// Load all the tiles in the set at once
	public void LoadTiles()
	{
		if (HasDynamicTiles)
		{	
			StartCoroutine(LoadTilesCoroutine());
		}
	}

	// Load just a single tile
	public void LoadTile(int nIndex)
	{
		StartCoroutine(LoadTileCoroutine(nIndex));
	}

	private IEnumerator LoadCoroutine()
	{
		PropManager propMgr = PropManager.Get;
		if (m_propLoadType == PropLoadType.k_eStreamed)
		{
			int nIndex = 0;
			for (int i=0; i<m_propPools.Length; i++)
			{
				if (m_propPools[i] == null)
				{
					PropPool pool = propMgr.GetSwapPool(m_propPrefabs[i].name);
					if (pool != null)
					{
						m_propPools[i] = pool;
					}
					else
					{
						string sceneName = gameObject.name + "_" + nIndex.ToString("D2");
						if (!LevelManager.IsValid || (LevelManager.State == LevelManager.ELevelState.k_eExit))
						{
							yield break;
						}

						m_nStreamingPool = i;
						yield return StartCoroutine(StreamLoad(sceneName));

						while (m_propPools[m_nStreamingPool] == null)
						{
							yield return null;
						}
						m_nStreamingPool = -1;
					}
					nIndex++;
				}
			}
		}
		else
		{
			if (m_propLoadType == PropLoadType.k_ePropManager)
			{
				m_propPools = propMgr.BasePropPools;
			}
			for (int i=0; i<m_propPools.Length; i++)
			{
				PropPool pool = propMgr.GetSwapPool(m_propPrefabs[i].name);
				if (pool != null)
				{
					m_propPools[i] = pool;
				}
			}
		}

		if ((m_trafficPools != null) && (m_trafficPools.Length > 0))
		{
			m_trafficFactory = new TrafficFactory(m_trafficPools);
		}
		
		for (int i=0; i<m_propPools.Length; i++)
		{
			m_propPools[i].InitOverflow();
		}

		StartCoroutine(PreWarm());

		m_bMainLoadComplete = true;

		if (HasDynamicTiles && (m_track == null) && ((TileSetStreamer.Get == null) || !TileSetStreamer.Get.TutorialMode))
		{	
			yield return StartCoroutine(LoadTilesCoroutine());
		}
	}
	
	// Loads the tiles one by one
	private IEnumerator LoadTilesCoroutine()
	{
		m_bIsLoading = true;

		int nNumTiles = (m_track != null) ? m_track.NumTiles : m_nNumDynamicTiles;

		for (int i=0; i<nNumTiles; i++)
		{
			if (!LevelManager.IsValid || (LevelManager.State == LevelManager.ELevelState.k_eExit))
			{
				yield break;
			}

			if ((m_track == null) || (m_track.m_tiles[i].m_tileSet == SourceIndex))
			{
				int nIndex = ((m_track != null) ? m_track.m_tiles[i].m_tile : i);
				yield return StartCoroutine(LoadTileCoroutine(nIndex));
			}
		}

		m_bIsLoading = false;
	}
	
	private IEnumerator LoadTileCoroutine(int nIndex)
	{
		if (m_tiles[nIndex] == null)
		{
			if ((m_tileSceneIndices[nIndex] >= 0) || ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
			{
				string sceneName = gameObject.name + (nIndex).ToString("D2");
				m_bTileRegistered = false;
			
				yield return StartCoroutine(StreamLoad(sceneName));
			
				while (!m_bTileRegistered)
				{
					yield return null;
				}
			}
			else
			{
				m_nNumLoadedTiles++;
			}
		}
	}

	private IEnumerator PreWarm()
	{
		int nCount = 0;
		for (int i=0; i<m_propPools.Length; i++)
		{
			if (!m_propPools[i].IsSwapPool)
			{
				GameObject[] instances = m_propPools[i].m_instances;
				for (int j=0; j<instances.Length; j++)
				{
					if (instances[j] != null)
					{
						PropDamageController pdc = instances[j].GetComponent<PropDamageController>();
						if (pdc != null)
						{
							pdc.Awake();
						}
						else
						{
							VehicleDamageController vdc = instances[j].GetComponent<VehicleDamageController>();
							if (vdc != null)
							{
								vdc.Awake();
							}
						}

						if ((++nCount & 15) == 0)
						{
							yield return null;
						}
					}
				}
			}
		}
	}

	public void AddDynamicTile(TrackTile tile)
	{
		tile.TileSet = this;
		m_tiles[tile.Index] = tile;
		
		m_nNumLoadedTiles++;
		
		// Ping any listeners that we've added a tile
		if (TileAdded != null)
		{
			TileAdded(this, new TileSetEventArgs(this, tile));
		}
		
		m_bTileRegistered = true;
	}

	public IEnumerator DestroyCoroutine()
	{
		for (int i=0; i<m_trafficPools.Length; i++)
		{
			for (int j=0; j<m_trafficPools[i].m_objects.Length; j++)
			{
				GameObject dynObj = m_trafficPools[i].m_objects[j];
				Destroy(dynObj);
			}
			yield return null;
		}

		int nCount = 0;
		for (int i=0; i<m_propPools.Length; i++)
		{
			if (!m_propPools[i].IsSwapPool)
			{
				for (int j=0; j<m_propPools[i].m_instances.Length; j++)
				{
					Destroy(m_propPools[i].m_instances[j]);
					if ((nCount++ & 15) == 0)
					{
						yield return null;
					}
				}
			}
			else
			{
				m_propPools[i] = null;	// We need to release the reference as we are part of the streamed region
			}
		}

		// Do these off in an amortised fashion to avoid framerate stalls as they clear out
		yield return null;
	}

	private IEnumerator StreamLoad(string scene)
	{
		// Perform a little extra wait if we've reached the middle of a mem warning. This is to
		// allow the device to reclaim more of it's native memory before we try to load
		if (ZalnoviaSingleton<GameManager>.Get.LastMemWarningTime > 0.0f)
		{
			while ((Time.realtimeSinceStartup - ZalnoviaSingleton<GameManager>.Get.LastMemWarningTime) < TileSetStreamer.k_fMemWarningLoadPause)
			{
				yield return null;
			}
		}

		AsyncOperation asyncLoad = Application.LoadLevelAdditiveAsync(scene);
		yield return asyncLoad;
	}

	public bool IsTileLoaded(int nIndex)
	{
		return m_tiles[nIndex] != null;
	}
}
