/*
 * Loads track tile sets as additive scenes and tracks them in a small packed array. Awake picks
 * exactly one start path: importing a preloaded set, the tutorial, a premade race track, or a
 * quick start. Each path first streams the base lightmap scene and records its lightmap count,
 * then streams tile set scenes. Newly loaded sets call RegisterTileSet and their tiles call
 * RegisterDynamicTile, which fill m_tileSets, shift tile lightmap indices and end the load through
 * OnLoadComplete. Unload and flush destroy tiles, then pooled objects, then the set, spread over
 * frames; all coroutines share m_eState, which Update and FlushCoroutine poll.
 */
using System;
using UnityEngine;
using System.Collections;

public class TileSetStreamer : MonoBehaviour {

	/// <summary>
	/// Event payload naming the tile set an event concerns; PostUnload and Flushed events send it
	/// with a null set.
	/// </summary>
	public class TileSetStreamerEventArgs : EventArgs
	{
		private TileSet			m_tileSet;

		public TileSetStreamerEventArgs(TileSet tileSet = null)
		{
			m_tileSet = tileSet;
		}

		public TileSet TileSet
		{
			get { return m_tileSet; }
		}
	}

	/// <summary>
	/// Load paths set k_eLoading and OnLoadComplete clears it; unload and flush hold k_eUnloading
	/// until they finish.
	/// </summary>
	public enum EState
	{
		k_eIdle,
		k_eLoading,
		k_eUnloading
	};
	
	public event EventHandler<TileSetStreamerEventArgs>	TileSetLoaded;
	public event EventHandler<TileSetStreamerEventArgs>	TileSetPreUnload;
	public event EventHandler<TileSetStreamerEventArgs>	TileSetPostUnload;
	public event EventHandler<TileSetStreamerEventArgs>	TileSetsFlushed;
	public event EventHandler<EventArgs>				TrackReady;
	public event EventHandler<EventArgs>				TrackLoaded;

	/// <summary>
	/// Capacity of m_tileSets; RegisterTileSet and ImportPreloadCoroutine append at index
	/// m_nNumTileSets.
	/// </summary>
	private const int					k_nMaxTileSets = 2;

	/// <summary>
	/// When true, a quick start begins at the set index saved under "DeathTileSet", unless the
	/// tutorial rules in Awake force set 0.
	/// </summary>
	public bool							m_bStartOnLast	= true;
	/// <summary>
	/// Scene names of the tile sets. Entry 0 plus "_Lightmaps" names the base lightmap scene, and a
	/// registered set's SourceIndex is its position in this array.
	/// </summary>
	public string[]						m_tileSetScenes;
	public int[]						m_nTileSetSceneCounts;
	
	private EState						m_eState;
	private AsyncOperation				m_asyncLoad;

	private TileSet[]					m_tileSets;
	private int							m_nNumTileSets;
	/// <summary>
	/// During a quick start the load ends once m_nTilesRequired tiles exist rather than the whole
	/// set, and Update skips its full-load check.
	/// </summary>
	private bool						m_bQuickLoad;
	/// <summary>
	/// Reset to 0 once reached, so a quick start calls OnLoadComplete only once however many tiles
	/// follow.
	/// </summary>
	private int							m_nTilesRequired;
	/// <summary>
	/// Lightmap count after the base scene loads. Tiles from sets other than source 0 are offset by
	/// it, and unloads trim the lightmap array back to it.
	/// </summary>
	private int							m_nBaseLightmapCount;
	private bool						m_bSavedBaseLightmapCount;

	/// <summary>
	/// The set whose load is in progress; Update polls it for completion and LoadTrackCoroutine
	/// waits on it.
	/// </summary>
	private TileSet						m_loadingTileSet;
	private PremadeTrack				m_track;
	/// <summary>
	/// When true, LoadTrackCoroutine skips the early three-tile start and raises TrackReady only
	/// after every set has loaded its tiles.
	/// </summary>
	private bool						m_bFullTrackLoad;
	private bool						m_bTutorialMode;

	/// <summary>
	/// Tiles of set 0 that are loaded, in this order, before the tutorial is reported loaded.
	/// </summary>
	private static readonly int[]		k_nTutorialTiles = { 0, 8, 1, 11 };
	
	/// <summary>
	/// Seconds StreamLoad waits after the last memory warning before starting a load; TileSet uses
	/// the same pause.
	/// </summary>
	public const float					k_fMemWarningLoadPause = 3.0f;

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so Get returns null when no streamer exists.
	/// </summary>
	private static TileSetStreamer		g_instance = null;
		
	public static TileSetStreamer Get
	{
		get { return g_instance; }
	}

	[System.Diagnostics.Conditional("TILESETSTREAMER_LOG")]
	private void TileSetStreamerLog(string msg)
	{
		Debug.Log("TileSetStreamer: " + msg);
	}

	public EState State
	{
		get { return m_eState; }
	}

	public bool AutoUnload
	{
		get;
		set;
	}

	public bool IsIdle
	{
		get { return (m_eState == EState.k_eIdle); }
	}

	public int NumTileSets
	{
		get { return m_tileSetScenes.Length; }
	}

	public int NumTileSetsLoaded
	{
		get { return m_nNumTileSets; }
	}

	public TileSet[] TileSets
	{
		get { return m_tileSets; }
	}

	public bool TutorialMode
	{
		get { return m_bTutorialMode; }
	}

	public TileSet LoadingTileSet
	{
		get { return m_loadingTileSet; }
	}
	
	private void Awake()
	{
		g_instance = this;
		m_eState = EState.k_eIdle;
		m_asyncLoad = null;
		m_tileSets = new TileSet[k_nMaxTileSets];
		m_nNumTileSets = 0;

		// Stays high until a quick start has enough tiles, when RegisterDynamicTile lowers it.
		Application.backgroundLoadingPriority = ThreadPriority.High;

		m_track = null;
		int nTileSet = m_bStartOnLast ? ZalnoviaPlayerPrefs.GetInt("DeathTileSet", 0) : 0;
		GameManager gameMgr = ZalnoviaSingleton<GameManager>.Get;
		m_bTutorialMode = false;
		// Outside race mode with tutorial runs unfinished or forced, play starts at set 0.
		// Tutorial mode applies only while run 1 is incomplete or the start is forced; after run 1
		// it is a normal quick start on set 0.
		if (!gameMgr.IsInRaceMode() && (!Tutorial.CompletedAllTutorialRuns || gameMgr.ForceTutorialStart))
		{
			nTileSet = 0;
			m_bTutorialMode = !Tutorial.CompletedRun1 || gameMgr.ForceTutorialStart;
		}
		else if ((gameMgr.CurrentLevelType == GameManager.ELevelType.k_eAsyncRace) || (gameMgr.CurrentLevelType == GameManager.ELevelType.k_eRace))
		{
			m_track = ZalnoviaSingleton<GameManager>.Get.RaceTrack;
		}

		// See if we receive a prebaked set
		TilePreload preload = TilePreload.Get;
		// Checked in priority order, so exactly one load path starts.
		if (preload != null)
		{
			StartCoroutine(ImportPreloadCoroutine(preload));
		}
		else if (m_bTutorialMode)
		{
			StartCoroutine(LoadTutorialCoroutine());
		}
		else if (m_track != null)
		{
			// The second tile of the race is loaded ubiquitously. This means that we can actually load as soon as the first
			// tile has been delivered
			m_bFullTrackLoad = true;
			StartCoroutine(LoadTrackCoroutine());
		}
		else
		{
			// This quick start completes once 3 tiles of the chosen set are loaded.
			StartCoroutine(QuickLoadCoroutine(nTileSet, 3));
		}
	}

	private void OnDestroy()
	{
		g_instance = null;
	}

	private void Start()
	{
	}
	
	private void Update()
	{
		// Only while idle, and at most one set per frame: UnloadCoroutine sets the state to
		// unloading at once, which blocks further requests.
		if (AutoUnload && (m_eState == EState.k_eIdle))
		{
			foreach (TileSet tileSet in m_tileSets)
			{
				if ((tileSet != null) && (tileSet.NumActiveTiles == 0))
				{
					RequestUnload(tileSet);
					break;
				}
			}
		}

		// Sets whose last tiles are counted without registering a tile, such as tiles with no
		// scene, never reach RegisterDynamicTile's check, so completion is also polled here.
		if ((m_eState == EState.k_eLoading) && !m_bQuickLoad && (m_loadingTileSet != null) && m_loadingTileSet.IsFullyLoaded)
		{
			OnLoadComplete(m_loadingTileSet);
		}
	}

	// Request a load of a given tile set
	public void RequestLoad(int nTileSet)
	{
		// Requests made while the level is missing or exiting are dropped.
		if (!LevelManager.IsValid || (LevelManager.State == LevelManager.ELevelState.k_eExit))
		{
			return;
		}

		StartCoroutine(LoadCoroutine(nTileSet));
	}
	
	// Request the unload of a given tile set
	public void RequestUnload(TileSet tileSet)
	{
		int nSlot = 0;
		for (; nSlot<m_nNumTileSets; nSlot++)
		{
			if (m_tileSets[nSlot] == tileSet)
			{
				break;
			}
		}

		StartCoroutine(UnloadCoroutine(nSlot));
	}

	// Request a complate flush of all tile sets. This is for game over and exit type momentss
	public void RequestFlush()
	{
		StartCoroutine(FlushCoroutine());
	}

	public void RegisterTileSet(TileSet tileSet)
	{
		// m_tileSets stays packed because UnloadCoroutine shifts later sets down when one is
		// removed.
		m_tileSets[m_nNumTileSets++] = tileSet;

		// Get the source index (the index of the scene that TileSet originates from)
		for (int i=0; i<m_tileSetScenes.Length; i++)
		{
			// A match needs the set's GameObject name to equal a scene name; without one,
			// SourceIndex stays at 0 for a new set.
			if (m_tileSetScenes[i] == tileSet.ID)
			{
				tileSet.SourceIndex = i;
				break;
			}
		}

		// We much check this first as a static only tile can kick off a TileLoadedEvent via the interface below
		// as the base attempts to preload all static tiles
		m_loadingTileSet = tileSet;
		// A set arrives with its static tiles counted as loaded, so a set with only static tiles
		// is complete at once; a quick start may also already have enough.
		if (!tileSet.HasDynamicTiles)
		{
			OnLoadComplete(tileSet);
		}
		else if (m_bQuickLoad && (tileSet.NumLoadedTiles >= m_nTilesRequired))
		{
			// If we are doing a fast race start then check here if we've loaded enough tiles. If so then we can
			// startup the level
			m_bQuickLoad = !tileSet.IsFullyLoaded;
            m_nTilesRequired = 0;
			OnLoadComplete(tileSet);
		}
	}

	private IEnumerator LoadCoroutine(int nTileSet)
	{
		if (!LevelManager.IsValid || (LevelManager.State == LevelManager.ELevelState.k_eExit))
		{
			yield break;
		}
		
		// The state becomes loading only after the exit check, and OnLoadComplete returns it to
		// idle once the new set is ready.
		m_eState = EState.k_eLoading;
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[nTileSet]));
	}
	
	private IEnumerator UnloadCoroutine(int nSlot)
	{
		m_eState = EState.k_eUnloading;

		TileSet tileSet = m_tileSets[nSlot];
		if (TileSetPreUnload != null)
		{
			TileSetPreUnload(this, new TileSetStreamerEventArgs(tileSet));
		}

		yield return StartCoroutine(DestroyCoroutine(tileSet));
		
		// Remove the unloaded tileset from the global list
		for (int i=nSlot+1; i<m_nNumTileSets; i++)
		{
			m_tileSets[i-1] = m_tileSets[i];
		}
	
		m_tileSets[--m_nNumTileSets] = null;

		m_eState = EState.k_eIdle;
		// Drops any lightmaps added beyond the base count, but only once that count has been
		// recorded.
		if (m_bSavedBaseLightmapCount)
		{
			FlushTileSetLightmaps();
		}

		if (TileSetPostUnload != null)
		{
			TileSetPostUnload(this, new TileSetStreamerEventArgs());
		}
	}

	private IEnumerator DestroyCoroutine(TileSet tileSet)
	{
		// Destroy all the tiles
		TrackTile[] tiles = tileSet.Tiles;

		// Marks the set as unloading and releases non-swap pool overflow before its tiles go.
		tileSet.OnUnload();
		
		for (int i=0; i<tiles.Length; i++)
		{
			if (tiles[i] != null)
			{
				// Each tile tears itself down over several frames. Its GameObject is then
				// destroyed and one frame is yielded per tile to spread the cost.
				yield return StartCoroutine(tiles[i].DestroyCoroutine());

				// This destroys the mesh data and thus the corresponding reference from the combiners.
				// Destroying it here saves us having to iterate again, though I guess if we run into Instantiate
				// issues we should move it
				Destroy(tiles[i].gameObject);
				yield return null;
			}
		}
		
		// Destroy the dynamic objects in this set
		yield return StartCoroutine(tileSet.DestroyCoroutine());

		// If we do this now then we can free naive references before we destroy the object and
		// ideally save garbage for the frame
		Destroy(tileSet.gameObject);

		// Set the flag on the level manager so that we will unload
		if (LevelManager.Get != null)
		{
			LevelManager.Get.UnloadAssets = true;
		}
	}

	private IEnumerator FlushCoroutine()
	{
		// Waits for any load or unload to finish so the destroys do not overlap another coroutine.
		while (m_eState != EState.k_eIdle)
		{
			yield return null;
		}

		m_eState = EState.k_eUnloading;

		// Unlike UnloadCoroutine, this leaves m_tileSets and m_nNumTileSets unchanged and does not
		// trim lightmaps.
		for (int i=0; i<m_nNumTileSets; i++)
		{
			yield return StartCoroutine(DestroyCoroutine(m_tileSets[i]));
		}
		
		m_eState = EState.k_eIdle;

		if (TileSetsFlushed != null)
		{
			TileSetsFlushed(this, new TileSetStreamerEventArgs());
		}
	}

	private IEnumerator QuickLoadCoroutine(int nTileSet, int nTilesReq)
	{
		m_eState = EState.k_eLoading;
		m_bQuickLoad = true;
		m_nTilesRequired = nTilesReq;

		// Load the lightmaps and save how many we have
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[0] + "_Lightmaps"));
		yield return null;
		SaveBaseLightMapCount();
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[nTileSet]));
	}

	public void RegisterDynamicTile(TrackTile tile)
	{
		// Look for the matching tile set by scene ID
		TileSet tileSet = null;
		for (int i=0; i<m_nNumTileSets; i++)
		{
			// Matches the tile to its set by the set's scene name.
			if (m_tileSets[i].ID == tile.TileSetID)
			{
				tileSet = m_tileSets[i];
				break;
			}
		}

		tileSet.AddDynamicTile(tile);

		// update the lightmap index appropriately
		if (tileSet.SourceIndex != 0)
		{
			ReIndexTileLightmapIndices(tile);
		}

		if (m_bQuickLoad)
		{
			// Check here if required number of tiles has been loaded and if so abort the
			// background loading thread. This allows the initial view to be set up quicker
			// while the scene finishes it's loading at regular priority
			if ((m_nTilesRequired != 0) && (tileSet.NumLoadedTiles >= m_nTilesRequired))
			{
				Application.backgroundLoadingPriority = ThreadPriority.Low;
                m_nTilesRequired = 0;
                OnLoadComplete(tileSet);
			}

			if (tileSet.IsFullyLoaded)
			{
				m_bQuickLoad = false;
			}
		}
		else if (tileSet.IsFullyLoaded)
		{
			OnLoadComplete(tileSet);
		}
	}

	private void ReIndexTileLightmapIndices(TrackTile tile)
	{
		Renderer[] renderers = tile.GetComponentsInChildren<Renderer>(true);
		if (renderers != null)
		{
			foreach (Renderer r in renderers)
			{
				int nIndex = r.lightmapIndex;
				// Renderers with lightmapIndex = 254 or 255 aren't using the lightmaps
				if ((nIndex == 254) || (nIndex == 255))
				{
					continue;
				}

				// Example: with a base count of 4, a renderer at index 2 moves to 6.
				r.lightmapIndex = nIndex + m_nBaseLightmapCount;
			}
		}
	}
	
	private void SaveBaseLightMapCount()
	{
		// If the base scene has no lightmaps the flag stays false, so unloads never trim the
		// array.
		if (!m_bSavedBaseLightmapCount && (LightmapSettings.lightmaps != null))
		{
			int nNumLightmaps = LightmapSettings.lightmaps.Length;
			if (nNumLightmaps > 0)
			{
				m_nBaseLightmapCount = nNumLightmaps;
				m_bSavedBaseLightmapCount = true;
			}
		}
	}

	private void FlushTileSetLightmaps()
	{
		LightmapData[] data = LightmapSettings.lightmaps;
		// Array.Resize cuts the array to the base count, dropping lightmaps added by other sets'
		// scenes; a shorter array would be padded with nulls.
		Array.Resize(ref data, m_nBaseLightmapCount);
		LightmapSettings.lightmaps = data;
	}

	private void OnLoadComplete(TileSet tileSet)
	{
		// Every completion returns the streamer to idle, including quick starts whose tiles keep
		// loading in the background.
		m_eState = EState.k_eIdle;
		m_loadingTileSet = null;
		// We spin off tile set events in this method as we may need to load several tile sets
		if (TileSetLoaded != null)
		{
			TileSetLoaded(this, new TileSetStreamerEventArgs(tileSet));
		}
	}
	
	private IEnumerator ImportPreloadCoroutine(TilePreload preload)
	{
		// Load the lightmaps and save how many we have
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[0] + "_Lightmaps"));
		yield return null;
		SaveBaseLightMapCount();
		
		// Now import the sets from the preloader
		foreach (TileSet tileSet in preload.TileSets)
		{
			if (tileSet != null)
			{
				if (tileSet.SourceIndex != 0)
				{
					// Sets other than source 0 bring their own lightmap scene, which must load
					// here because the set's scene is not streamed again.
					yield return StartCoroutine(StreamLoad(m_tileSetScenes[tileSet.SourceIndex] + "_Lightmaps"));
					yield return null;
				}

				// We must null the preloaded tiles so that the self-registering will correctly add them
				TrackTile[] tiles = tileSet.Tiles;
				for (int j=0; j<tiles.Length; j++)
				{
					if (tiles[j] != null)
					{
						// Tiles and the set are detached from the preloader's hierarchy so that
						// destroying the preloader below leaves them alive.
						tiles[j].transform.parent = null;
					}
				}

				tileSet.transform.parent = null;
				// Imported sets are appended directly rather than through RegisterTileSet, so each
				// keeps the SourceIndex it already had.
				m_tileSets[m_nNumTileSets++] = tileSet;

				OnLoadComplete(tileSet);
			}
		}

		// Destroy the preloader
		Destroy(preload.gameObject);

		// After an import, a race raises both track events together.
		if (m_track != null)
		{
			if (TrackReady != null)
				TrackReady(this, new EventArgs());
			
			if (TrackLoaded != null)
				TrackLoaded(this, new EventArgs());
		}
	}
	
	private IEnumerator LoadTrackCoroutine()
	{
		// Preload lightmaps and save the index of the first one
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[0] + "_Lightmaps"));
		yield return null;
		SaveBaseLightMapCount();

		// Load all tile sets that are in the track
		int nLoadedMask = 0;
		for (int i=0; i<m_track.m_tiles.Length; i++)
		{
			int nTileSet = m_track.m_tiles[i].m_tileSet;
			int nMask = 1 << nTileSet;
			if ((nLoadedMask & nMask) == 0)
			{
				int nNumSetsBefore = m_nNumTileSets;
				yield return StartCoroutine(StreamLoad(m_tileSetScenes[nTileSet]));
				nLoadedMask |= nMask;

				// Wait for the tileset to notify itself as complete
				while ((m_nNumTileSets == nNumSetsBefore) || ((m_loadingTileSet != null) && !m_loadingTileSet.IsMainLoadComplete))
				{
					yield return null;
				}

				// Null this out now that we've finished importing. This will trigger the QA to look for the next
				m_loadingTileSet = null;
			}
		}

		if (!m_bFullTrackLoad)
		{
			// Load the first 3 tiles of the track
			for (int i=0; i<3; i++)
			{
				PremadeTrack.Tile trackTile = m_track.m_tiles[i];
				// With two sets loaded, a track tile not from slot 0's source is taken from slot
				// 1.
				TileSet tileSet = m_tileSets[0];
				if (trackTile.m_tileSet != tileSet.SourceIndex)
				{
					tileSet = m_tileSets[1];
				}
				tileSet.LoadTile(trackTile.m_tile);

				// Wait to load
				while (!tileSet.IsTileLoaded(trackTile.m_tile))
				{
					yield return null;
				}
			}

			// Notify anyone that needs to know that the track is ready to go
			if (TrackReady != null)
			{
				TrackReady(this, new EventArgs());
			}
		}

		// Trigger all the tile sets to do their load
		for (int i=0; i<m_nNumTileSets; i++)
		{
			// With a track, LoadTiles loads only this set's tiles, in track order.
			m_tileSets[i].LoadTiles();

			// Wait for the load of all futures tiles to complete until loading the next set.
			// This is so that we don't run out of memory as we signal
			while (m_tileSets[i].IsLoading)
			{
				yield return null;
			}
		}

		if (m_bFullTrackLoad && (TrackReady != null))
		{
			TrackReady(this, new EventArgs());
		}
		if (TrackLoaded != null)
		{
			TrackLoaded(this, new EventArgs());
		}
	}

	private IEnumerator LoadTutorialCoroutine()
	{
		// Preload lightmaps and save the index of the first one
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[0] + "_Lightmaps"));
		yield return null;
		SaveBaseLightMapCount();

		// Load the tutorial lighting set
		yield return StartCoroutine(StreamLoad(m_tileSetScenes[0]));
		// Slot 0 is read straight after the scene load, which relies on the set having registered
		// during it.
		TileSet tileSet = m_tileSets[0];

		for (int i=0; i<k_nTutorialTiles.Length; i++)
		{
			tileSet.LoadTile(k_nTutorialTiles[i]);

			// Wait to load
			while (!tileSet.IsTileLoaded(k_nTutorialTiles[i]))
			{
				yield return null;
			}
		}

		// The tutorial is reported loaded once its listed tiles are in. The rest of the set loads
		// afterwards, because TileSet skips its own tile load in tutorial mode.
		OnLoadComplete(tileSet);
		
		tileSet.LoadTiles();

		// Wait for the load of all futures tiles to complete until loading the next set.
		while (tileSet.IsLoading)
		{
			yield return null;
		}
	}

	private IEnumerator StreamLoad(string scene)
	{
		// Perform a little extra wait if we've reached the middle of a mem warning. This is to
		// allow the device to reclaim more of it's native memory before we try to load
		if (ZalnoviaSingleton<GameManager>.Get.LastMemWarningTime > 0.0f)
		{
			// A LastMemWarningTime of 0 skips the wait. Example: a warning at 100.0 s and a
			// request at 101.5 s waits until 103.0 s.
			while ((Time.realtimeSinceStartup - ZalnoviaSingleton<GameManager>.Get.LastMemWarningTime) < k_fMemWarningLoadPause)
			{
				yield return null;
			}
		}

		// Additive loading keeps the objects already in the scene; m_asyncLoad is held only while
		// a load is running.
		m_asyncLoad = Application.LoadLevelAdditiveAsync(scene);
		yield return m_asyncLoad;
		m_asyncLoad = null;
	}
}
