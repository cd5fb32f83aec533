/*
 * Grows a road of tiles around the player, one step at a time. When the player enters a tile,
 * TileTriggered makes it the current tile. It then either starts the UpdateTrack coroutine at once
 * or sets a flag that Update acts on once the player is well inside that tile. UpdateTrack drops
 * every active tile except the previous and current ones, then fills the current tile's free
 * anchors by mode: tutorial list, premade layout, or random, directed, straight or transition
 * picks. Two tile sets are held, active and inactive; streamer events fill them, Update requests
 * loads and unloads, and entering a tile of the other set swaps them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The current, previous and next tile, the mode, the premade track, the tutorial list and the
/// OnTile* notifications used here all come from the TileRandomiser base.
/// </summary>
public class TrackRandomiserBranching : TileRandomiser
{
	const int k_nUnitySceneLimit = 221;
	/// <summary>
	/// Caps how many scene indices m_nTileSetIndices stores: slot 0 is always the main set and up
	/// to three other sets follow in shuffled order.
	/// </summary>
	const int k_nMaxTileSets = 4;


	/// <summary>
	/// When set, TileTriggered never starts UpdateTrack or raises m_bUpdate, so the track stops
	/// growing beyond the tiles already placed.
	/// </summary>
	public bool m_bStatic;
	/// <summary>
	/// Resources path loaded in Awake to build the blocker pool, and only when the level type needs
	/// blockers.
	/// </summary>
	public string m_blockerPrefab;

	/// <summary>
	/// How many transition tiles may be spawned from the main set (source index 0) before the
	/// inactive set is flagged for unloading; other sets ignore this limit.
	/// </summary>
	public int m_nMaxTransitionAttempts = 5;


	/// <summary>
	/// Scene indices in the order picked in Awake: index 0 is the main set, and LoadNextTileSet
	/// draws at random from slot 1 onward.
	/// </summary>
	int[] m_nTileSetIndices;
	int m_nNumTileSetIndices;

	/// <summary>
	/// Transition tiles collected from both loaded sets, emptied whenever a set finishes unloading.
	/// </summary>
	List<TrackTile> m_transitionTiles;
	/// <summary>
	/// Tiles currently joined into the track, in attach order; null until StartTrack first runs.
	/// </summary>
	LinkedList<TrackTile> m_activeTiles;
	/// <summary>
	/// Count of new tiles to enter before UpdateTrack may try a transition tile, rolled from the
	/// active set's min/max range.
	/// </summary>
	int m_nTilesTillTransition;
	int m_nTransitionAttempts;

	TileSetStreamer m_tileSetStreamer = null;
	/// <summary>
	/// The random pickers draw from the active set; the inactive set is the other loaded one, and
	/// SwapTileSets exchanges the two.
	/// </summary>
	TileSet m_activeTileSet = null;
	TileSet m_inactiveTileSet = null;
	/// <summary>
	/// Set after returning to the main set or after m_nMaxTransitionAttempts transitions; Update
	/// unloads once the streamer is idle and none of the inactive set's tiles are active.
	/// </summary>
	bool m_bUnloadInactive;
	/// <summary>
	/// Pending growth request, honoured by Update once the player is inside the shrunken bounds of
	/// the current tile.
	/// </summary>
	bool m_bUpdate;
	/// <summary>
	/// True while UpdateTrack runs, so Update won't start a second copy.
	/// </summary>
	bool m_bUpdating;

	/// <summary>
	/// Source index of the most recently loaded non-main set, so LoadNextTileSet can avoid picking
	/// it twice in a row.
	/// </summary>
	int m_nLastTileSet;

	// Track candidates.
	TrackTile[] m_candidateTiles;

	// Cut-tile blockers
	GameObject[] m_blockers;
	/// <summary>
	/// Free blockers sit in m_blockers[0..m_nNumFreeBlockers-1], used as a stack by AllocBlocker
	/// and FreeBlocker.
	/// </summary>
	int m_nNumFreeBlockers;


	/// <summary>
	/// Exit order, as TrackTile.EAnchorType values, used by the random growth loop in UpdateTrack;
	/// the tutorial and premade branches go in plain 0..COUNT-1 order.
	/// </summary>
	static readonly int[] k_anchorAttachOrder = { 2, 1, 0, 3 };


	/// <summary>
	/// Because of ConditionalAttribute, calls to this method, and the building of their arguments,
	/// only happen in builds that define TRACKRANDOMISERBRANCHING_LOG.
	/// </summary>
	[System.Diagnostics.ConditionalAttribute("TRACKRANDOMISERBRANCHING_LOG")]
	void TrackRandomiserBranchingLog(string msg)
	{
		Debug.Log("TrackRandomiserBranching: " + msg);
	}


	/// <summary>
	/// Subscribes to the streamer's events, builds the order of tile sets to visit, and allocates
	/// the blocker pool. Without a streamer, only the track state and blockers are set up, and
	/// Start later builds one set from the scene's tiles.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		m_transitionTiles = new List<TrackTile>();

		// Set up tile sets.
		m_tileSetStreamer = FindObjectOfType(typeof(TileSetStreamer)) as TileSetStreamer;
		if (m_tileSetStreamer != null)
		{
			m_tileSetStreamer.TileSetLoaded += TileSetLoaded;
			m_tileSetStreamer.TileSetPreUnload += TileSetPreUnload;
			m_tileSetStreamer.TileSetPostUnload += TileSetPostUnload;
			m_tileSetStreamer.TrackReady += TrackReady;
			m_tileSetStreamer.TrackLoaded += TrackLoaded;

			m_nTileSetIndices = new int[k_nMaxTileSets];
			m_nTileSetIndices[m_nNumTileSetIndices++] = 0; // main tileset always first.


			// Shuffle array to produce sequence for subsequent transition tilesets.

			int nNumSources = m_tileSetStreamer.m_tileSetScenes.Length - 1;

			// With only the main scene there is nothing to shuffle, and the index list keeps its
			// single entry.
			if (nNumSources != 0)
			{
				int[] indices = new int[nNumSources];
				for (int i = 0; i < nNumSources; i++)
				{
					indices[i] = i + 1;
				}

				// Draws without replacement: it takes a random remaining entry, then shifts the
				// later entries left over it. With scenes 1,2,3 and Random.Range returning 1,
				// value 2 is taken, the list becomes 1,3 and nNumSources drops to 2.
				while (m_nNumTileSetIndices < k_nMaxTileSets && nNumSources != 0)
				{
					int nIndex = Random.Range(0, nNumSources);
					int nValue = indices[nIndex];
					while (++nIndex < nNumSources)
					{
						indices[nIndex - 1] = indices[nIndex];
					}
					nNumSources--;

					m_nTileSetIndices[m_nNumTileSetIndices++] = nValue;
				}
			}
		}

		m_bUnloadInactive = false;
		m_bUpdate = false;
		m_bUpdating = false;

		// Track generation state.
		m_candidateTiles = new TrackTile[13];
		m_nLastTileSet = 0;

		// Allocate cut tile blockers, so that they aren't created/destroyed during the run and
		// cause garbage collection issues.
		int nMaxBlockers = 0;
		// Races get 256 blockers and an unfinished first tutorial run gets 16. Other levels
		// allocate none, so m_nNumFreeBlockers stays 0 and AllocBlocker returns null.
		if (ZalnoviaSingleton<GameManager>.Get.CurrentLevelType == GameManager.ELevelType.k_eRace ||
			ZalnoviaSingleton<GameManager>.Get.CurrentLevelType == GameManager.ELevelType.k_eAsyncRace)
		{
			nMaxBlockers = 256;
		}
		else if (!Tutorial.CompletedRun1)
		{
			nMaxBlockers = 16;
		}
		if (nMaxBlockers != 0)
		{
			GameObject prefab = Resources.Load(m_blockerPrefab) as GameObject;
			m_blockers = new GameObject[nMaxBlockers];
			for (int i = 0; i < nMaxBlockers; i++)
			{
				// Each blocker starts inactive, matching the state FreeBlocker leaves returned
				// objects in.
				GameObject newBlocker = Instantiate(prefab) as GameObject;
				newBlocker.SetActive(false);
				m_blockers[i] = newBlocker;
			}
			m_nNumFreeBlockers = nMaxBlockers;
		}
	}


	/// <summary>
	/// Unhooks from the streamer. The tile set is destroyed here only when Start built it locally,
	/// because otherwise it arrived through the streamer's events.
	/// </summary>
	protected override void OnDestroy()
	{
		if (m_tileSetStreamer != null)
		{
			m_tileSetStreamer.TileSetLoaded -= TileSetLoaded;
			m_tileSetStreamer.TileSetPreUnload -= TileSetPreUnload;
			m_tileSetStreamer.TileSetPostUnload -= TileSetPostUnload;
			m_tileSetStreamer.TrackReady -= TrackReady;
			m_tileSetStreamer.TrackLoaded -= TrackLoaded;
		}
		else if (m_activeTileSet != null)
		{
			Destroy(m_activeTileSet.gameObject);
		}

		if (m_activeTiles != null)
		{
			m_activeTiles.Clear();
		}

		base.OnDestroy();
	}


	/// <summary>
	/// Registers with each manager that exists. When no streamer was found, it wraps every
	/// TrackTile already in the scene in a new TileSet and starts from those. Fewer than two tiles
	/// leaves the track unstarted, since StartTrack places two.
	/// </summary>
	void Start()
	{
		// Hook up to managers.
		if (LevelManager.IsValid)
		{
			LevelManager.Get.SetTileRandomiser(this);
		}
		if (AttackAIManager.IsValid)
		{
			AttackAIManager.Get.SetTileRandomiser(this);
		}
		if (ObstaclesManager.IsValid)
		{
			ObstaclesManager.Get.SetTileRandomiser(this);
		}
		if (SkidmarksManager.IsValid)
		{
			SkidmarksManager.Get.SetTileRandomiser(this);
		}
		if (VehicleSwapManager.IsValid)
		{
			VehicleSwapManager.Get.SetTileRandomiser(this);
		}



		// Set up single set.
		if (m_tileSetStreamer == null)
		{
			TrackTile[] tiles = FindObjectsOfType(typeof(TrackTile)) as TrackTile[];

			if (tiles.Length >= 2)
			{
				// Create a parent object for the preloaded tiles
				GameObject tileSetAsset = new GameObject("TileSet");
				m_activeTileSet = tileSetAsset.AddComponent<TileSet>();
				m_activeTileSet.m_tiles = tiles;

				foreach (var tile in tiles)
				{
					// Tiles start hidden; StartTrack and the distance check in Update switch them
					// on.
					tile.gameObject.SetActive(false);
				}
				StartTrack();
			}
		}
	}


	/// <summary>
	/// Runs three jobs each frame: starting pending growth, showing or hiding tiles by distance to
	/// the player's approach sphere, and requesting tile set loads and unloads.
	/// </summary>
	void Update()
	{
		// Check for player proximity to tiles.
		GameObject player = LevelManager.GetPlayer1();
		GameObject playerApproach = LevelManager.GetPlayer1Approach();
		SphereCollider playerSphere = playerApproach.collider as SphereCollider;

		// If the current tile is approaching the player, it's time to set it up.
		if (m_currTile != null && m_bUpdate)
		{
			// A negative expansion shrinks the bounds by 50 in size, which is 25 units per side in
			// x and z, so growth waits until the player is well inside the tile rather than at its
			// edge.
			Vector3 vShrinkage = new Vector3(-50, 0, -50);

			Bounds tileBounds = m_currTile.collider.bounds;
			tileBounds.Expand(vShrinkage);

			if (tileBounds.Intersects(player.collider.bounds))
			{
				// While a coroutine is running, m_bUpdate stays set and is retried next frame.
				if (!m_bUpdating)
				{
					m_bUpdate = false;
					StartCoroutine(UpdateTrack());
				}
			}
		}

		// Distance check for the track tiles.
		if (m_activeTiles != null)
		{
			Vector3 vPlayerPos = playerSphere.bounds.center;
			float fPlayerRadius = playerSphere.radius;
			float fPlayerRadiusSqr = fPlayerRadius * fPlayerRadius;

			foreach (var tile in m_activeTiles)
			{
				BoxCollider tileBox = tile.collider as BoxCollider;
				// For hidden tiles, the box is built from the transform position plus the collider
				// centre and size, which ignores rotation and scale.
				Bounds tileBounds = tile.gameObject.activeSelf ? tileBox.bounds : new Bounds(tile.transform.position + tileBox.center, tileBox.size);

				float fSqrDistance = tileBounds.SqrDistance(vPlayerPos);

				// Entering the sphere shows the tile and reports the anchor nearest the player.
				// Staying inside only passes the sphere on. Leaving reports the nearest anchor,
				// then hides the tile. Comparing squared distances avoids a square root.
				if (fSqrDistance <= fPlayerRadiusSqr)
				{
					if (!tile.gameObject.activeSelf)
					{
						tile.gameObject.SetActive(true);

						// Notify tile.
						tile.OnApproachEnter();

						// Notify listeners.
						TrackTile.EAnchorType playerExit = tile.ClosestAnchorToPoint(vPlayerPos);
						OnTileApproached(tile, playerExit);
					}
					else
					{
						// Notify tile.
						tile.OnApproachStay(playerSphere);
					}
				}
				else if (tile.gameObject.activeSelf)
				{
					// Notify listeners.
					TrackTile.EAnchorType playerExit = tile.ClosestAnchorToPoint(vPlayerPos);
					OnTileUnapproached(tile, playerExit);

					// Notify tile.
					tile.OnApproachExit();
					tile.gameObject.SetActive(false);
				}
			}
		}

		// Spawn/Unload tile sets.
		if (m_premadeTrack == null && m_activeTileSet != null && m_activeTileSet.IsFullyLoaded && m_bTransitionsEnabled)
		{
			// Only one extra set is held at a time. With none held, a load is requested when the
			// streamer is idle, other sets exist and the mode isn't tutorial or simple. Once one
			// is held, it is unloaded when flagged and unused.
			if (m_inactiveTileSet == null)
			{
				if (m_tileSetStreamer.IsIdle &&
					m_tileSetStreamer.NumTileSets > 1 &&
					m_eMode != EMode.k_eTutorial && m_eMode != EMode.k_eSimple)
				{
					LoadNextTileSet();
				}
			}
			else if (m_bUnloadInactive &&
					 m_tileSetStreamer.IsIdle &&
					 m_inactiveTileSet.NumActiveTiles == 0)
			{
				UnloadInactiveTileSet();
			}
		}
	}


	/// <summary>
	/// From the main set, it picks a random slot other than 0 and retries while that slot repeats
	/// the last visited set, unless only one other slot exists. For example, with slots [0,3,1,2]
	/// and last set 3, it retries until it gets 1 or 2. From any other set, nSourceIndex stays 0,
	/// so the main set is requested back.
	/// </summary>
	void LoadNextTileSet()
	{
		int nSourceIndex = 0;

		if (m_activeTileSet.SourceIndex == 0)
		{
			int nShuffleIndex;
			do
			{
				nShuffleIndex = Random.Range(1, m_nNumTileSetIndices);
				nSourceIndex = m_nTileSetIndices[nShuffleIndex];
			}
			while (nSourceIndex == m_nLastTileSet && m_nNumTileSetIndices != 2);
		}

		m_tileSetStreamer.RequestLoad(nSourceIndex);
	}


	/// <summary>
	/// Clears the unload flag. If the countdown had run out, it rolls a new one from the active
	/// set's range, with MaxTilesForTransition + 1 because integer Random.Range excludes its upper
	/// bound.
	/// </summary>
	void UnloadInactiveTileSet()
	{
		m_tileSetStreamer.RequestUnload(m_inactiveTileSet);
		m_bUnloadInactive = false;

		if (m_nTilesTillTransition <= 0)
		{
			m_nTilesTillTransition = Random.Range(m_activeTileSet.MinTilesForTransition, m_activeTileSet.MaxTilesForTransition + 1);
			m_nTransitionAttempts = 0;
		}
	}


	/// <summary>
	/// Exchanges the two sets, then rolls a new transition countdown for the set that is now
	/// active.
	/// </summary>
	void SwapTileSets()
	{
		TileSet temp = m_activeTileSet;
		m_activeTileSet = m_inactiveTileSet;
		m_inactiveTileSet = temp;

		OnChangeTileSet();
	}


	/// <summary>
	/// Ignores repeat calls for the current tile. Otherwise it counts down toward a transition,
	/// shifts current to previous, swaps sets when the new tile belongs to the other set, advances
	/// premade or tutorial progress, and requests growth.
	/// </summary>
	public override void TileTriggered(TrackTile tile, bool bImmediateUpdate = false)
	{
		TrackTile newTile = tile;
		if (newTile != m_currTile)
		{
			if (m_currTile != null)
			{
				OnTileExited(m_currTile);
			}

			// Only forward moves count, not stepping back onto the previous tile, and only while
			// an inactive set that isn't unloading exists to transition into.
			if (m_nTilesTillTransition > 0 && newTile != m_prevTile && m_bTransitionsEnabled && m_inactiveTileSet != null && !m_inactiveTileSet.IsUnloading)
			{
				m_nTilesTillTransition--;
			}

			m_prevTile = m_currTile;
			m_currTile = newTile;

			if (m_prevTile != null)
			{
				m_prevTile.ExitedTo(m_currTile);
			}

			OnTileEntered(m_currTile);

			// If the new tile isn't from the active set, it must be a transition.
			if (m_currTile.TileSet != m_activeTileSet && !m_currTile.IsTransition)
			{
				// A non-transition tile from the other set means the player has passed through a
				// transition, so that set becomes active.
				SwapTileSets();
			}

			// Check premade track progression.
			if (m_eMode == EMode.k_ePremade)
			{
				// Progress advances when the new tile matches the next layout entry's set and
				// tile; otherwise the move counts as going back and the index drops by one. At the
				// last entry, the index always drops.
				if (m_nTileIndex + 1 != m_premadeTrack.m_tiles.Length)
				{
					PremadeTrack.Tile nextTile = m_premadeTrack.m_tiles[m_nTileIndex + 1];
					if (m_currTile.TileSet.SourceIndex == nextTile.m_tileSet &&
						m_currTile.Index == nextTile.m_tile)
					{
						++m_nTileIndex;
					}
					else
					{
						--m_nTileIndex;
					}
				}
				else
				{
					--m_nTileIndex;
				}
			}
			else if (m_eMode == EMode.k_eTutorial)
			{
				// Same rule for the tutorial list. With looping, a step past the end wraps to 0
				// and -1 wraps to the last entry; for example, with 4 tiles at index 3, moving
				// forward checks entry 0. Without looping, at the last entry the index always drops.
				int nTileIndex = m_nTileIndex + 1;
				if (nTileIndex == m_nTutorialTiles.Length && m_bTutorialTilesLoop)
				{
					nTileIndex -= m_nTutorialTiles.Length;
				}

				if (nTileIndex != m_nTutorialTiles.Length && tile.Index == m_nTutorialTiles[nTileIndex])
				{
					m_nTileIndex = nTileIndex;
				}
				else
				{
					--m_nTileIndex;
				}

				if (m_nTileIndex == -1 && m_bTutorialTilesLoop)
				{
					m_nTileIndex += m_nTutorialTiles.Length;
				}
			}

			if (!m_bStatic)
			{
				// An immediate update starts the coroutine now; otherwise Update starts it once
				// the player is well inside the tile.
				if (bImmediateUpdate)
				{
					StartCoroutine(UpdateTrack());
				}
				else
				{
					m_bUpdate = true;
				}
			}
		}
	}


	/// <summary>
	/// The first set to arrive becomes active and may start the track; any later set becomes the
	/// inactive one. Either way its transition tiles are collected, and a TileAdded handler picks
	/// up tiles that arrive later.
	/// </summary>
	void TileSetLoaded(object sender, TileSetStreamer.TileSetStreamerEventArgs e)
	{
		if (m_activeTileSet == null)
		{
			m_activeTileSet = e.TileSet;

			// Only a non-main set counts as last visited, which is the value LoadNextTileSet
			// avoids repeating.
			if (m_activeTileSet.SourceIndex != 0)
			{
				m_nLastTileSet = m_activeTileSet.SourceIndex;
			}

			if (m_activeTileSet.HasDynamicTiles && !m_activeTileSet.IsFullyLoaded)
			{
				m_activeTileSet.TileAdded += DynamicTileAdded;
			}

			OnChangeTileSet();

			// Sift through the candidates for transition tiles.
			foreach (var tile in m_activeTileSet.Tiles)
			{
				if (tile != null && tile.IsTransition)
				{
					m_transitionTiles.Add(tile);
				}
			}

			// Premade tracks start from TrackReady instead; an active set with fewer than two
			// loaded tiles waits for DynamicTileAdded.
			if (m_premadeTrack == null && m_currTile == null && m_activeTileSet.NumLoadedTiles >= 2)
			{
				StartTrack();
			}
		}
		else
		{
			m_inactiveTileSet = e.TileSet;
			m_nLastTileSet = m_inactiveTileSet.SourceIndex;

			if (m_inactiveTileSet.HasDynamicTiles && !m_inactiveTileSet.IsFullyLoaded)
			{
				m_inactiveTileSet.TileAdded += DynamicTileAdded;
			}

			// Sift through the candidates for transition tiles.
			foreach (var tile in m_inactiveTileSet.Tiles)
			{
				if (tile != null && tile.IsTransition)
				{
					m_transitionTiles.Add(tile);
				}
			}
		}
	}


	/// <summary>
	/// Rolls a countdown within [Min, Max] inclusive; for example, Min 3 and Max 6 call
	/// Random.Range(3, 7), giving 3 to 6. Returning to the main set while another set is loaded
	/// flags that other set for unloading.
	/// </summary>
	void OnChangeTileSet()
	{
		m_nTilesTillTransition = Random.Range(m_activeTileSet.MinTilesForTransition, m_activeTileSet.MaxTilesForTransition + 1);
		m_nTransitionAttempts = 0;

		m_bUnloadInactive = m_inactiveTileSet != null && m_activeTileSet.SourceIndex == 0;
	}


	/// <summary>
	/// Starts the track once the active set holds at least two tiles, since StartTrack places two,
	/// and stops listening once the active set is fully loaded.
	/// </summary>
	void DynamicTileAdded(object sender, TileSet.TileSetEventArgs e)
	{
		if (e.TileSet == m_activeTileSet)
		{
			if (m_premadeTrack == null && (m_activeTiles == null || m_activeTiles.Count == 0) && m_activeTileSet.NumLoadedTiles >= 2)
			{
				StartTrack();
			}
		}

		TrackTile tile = e.Tile;
		if (tile.IsTransition)
		{
			m_transitionTiles.Add(tile);
		}

		if (m_activeTileSet.IsFullyLoaded)
		{
			m_activeTileSet.TileAdded -= DynamicTileAdded;
		}
	}


	void TileSetPreUnload(object sender, TileSetStreamer.TileSetStreamerEventArgs args)
	{
	}


	void TileSetPostUnload(object sender, TileSetStreamer.TileSetStreamerEventArgs args)
	{
		// Tile set is no longer loaded, so stop looking at the tiles.
		m_inactiveTileSet = null;
		m_transitionTiles.Clear();
	}


	/// <summary>
	/// Places the first two tiles: a dormant tile whose south anchor sits at (0, 0, 30), and the
	/// tile the player starts on, joined at that south exit. m_currTile becomes the new tile and
	/// m_nextTile the dormant one.
	/// </summary>
	void StartTrack()
	{
		// Track direction.
		TrackTile.EAnchorType dormantExit = TrackTile.EAnchorType.k_eSouth;

		// Choose an tile with an exit on the opposite side
		TrackTile.EAnchorType dormantEntry = TrackTile.OppositeAnchor(dormantExit);
		TrackTile dormantTile = null;
		TrackTile newTile = null;

		if (m_eMode == EMode.k_eTutorial)
		{
			// Tutorial mode uses list entries 1 and 0, premade mode uses layout entries 1 and 0,
			// and other modes pick at random by anchor.
			dormantTile = m_activeTileSet.Tiles[m_nTutorialTiles[1]];
		}
		else if (m_eMode == EMode.k_ePremade)
		{
			dormantTile = PickTrackTile(1);
			dormantTile.TrackIndex = 1;
		}
		else
		{
			dormantTile = PickRandomTile(dormantExit);
		}

		// Place the first tile.
		Vector3 localOffset = dormantTile.GetAnchorTransform(TrackTile.EAnchorType.k_eSouth).localPosition;

		// The anchor's local position is used directly as a world offset, which puts the south
		// anchor exactly at (0, 0, 30) only for an unrotated, unscaled tile.
		dormantTile.transform.position = new Vector3(0, 0, 30) - localOffset;
		dormantTile.Prepare();
		dormantTile.gameObject.SetActive(true);

		// Pick the next tile to join, if tutorial pick the specific tile
		if (m_eMode == EMode.k_eTutorial)
		{
			newTile = m_activeTileSet.Tiles[m_nTutorialTiles[0]];
		}
		else if (m_eMode == EMode.k_ePremade)
		{
			newTile = PickTrackTile(0);
			newTile.TrackIndex = 0;
		}
		else
		{
			newTile = PickRandomTile(dormantEntry);
		}

		// Compute its position.
		Transform newTileEntry = newTile.GetAnchorTransform(dormantEntry);
		Transform dormantTileExit = dormantTile.GetAnchorTransform(dormantExit);
		// Shifts the new tile so its entry anchor lands on the dormant tile's exit anchor.
		newTile.transform.position = dormantTileExit.position - newTileEntry.localPosition;
		newTile.Prepare();
		newTile.gameObject.SetActive(true);

		// Add the tile to the active list.
		m_prevTile = null;
		m_currTile = newTile;
		m_nextTile = dormantTile;
		m_activeTiles = new LinkedList<TrackTile>();
		m_activeTiles.AddLast(newTile);
		m_activeTiles.AddLast(dormantTile);

		// Mark them as connected.
		newTile.Attach(dormantTile, dormantEntry, false);

		// Set up the road network.
		if (m_roadNetwork != null)
		{
			Destroy(m_roadNetwork);
		}
		m_roadNetwork = gameObject.AddComponent<RoadNetwork>();
		// Roads are linked only when both tiles have them.
		if (newTile.HasRoads && dormantTile.HasRoads)
		{
			m_roadNetwork.SetStartTile(newTile);
			m_roadNetwork.ConnectTile(newTile, dormantTile, dormantEntry);
		}

		// Notify listeners.
		OnTileAttached(newTile, TrackTile.EAnchorType.k_eNone);
		OnTileAttached(dormantTile, dormantExit);

		// Premade tiles get blockers on every anchor other than their layout entry and exit.
		if (m_eMode == EMode.k_ePremade)
		{
			ActivateBlockers(newTile);
			ActivateBlockers(dormantTile);
		}

		// Mark the tiles to be ready.
		newTile.OnApproachEnter();
		OnTileApproached(newTile, dormantExit);

		// Don't update the dormant tile until we leave it.
		if (m_eMode == EMode.k_eRace || m_eMode == EMode.k_ePremade)
		{
			newTile.TrafficEnabled = false;
			dormantTile.TrafficEnabled = false;
		}

		// Start the tile with player control until further notice
		dormantTile.OnApproachEnter();
		OnTileApproached(dormantTile, dormantExit);


		// Do the intro cut scene which goes from our segment to the new one
		if (m_eMode == EMode.k_eRace)
		{
			dormantTile.PlayIntro();
		}
		else if (m_eMode == EMode.k_ePremade)
		{
			// Premade and tutorial progress both start at index 0, the tile the player starts on.
			m_nTileIndex = 0;
		}
		else if (m_eMode == EMode.k_eTutorial)
		{
			m_nTileIndex = 0;
			newTile.ActivateBlockers(dormantEntry);
		}

		// Set up the intro cutscene to be used by clients.
		m_introCutscene = dormantTile.IntroCutscene;

		OnTrackStarted(dormantTile);
	}


	/// <summary>
	/// Runs as a coroutine and yields a frame after each detach or attach to spread the cost. It
	/// first drops every active tile except the previous and current ones, then fills the current
	/// tile's free anchors, and finally reports the current tile as ready.
	/// </summary>
	IEnumerator UpdateTrack()
	{
		m_bUpdating = true;

		// Remove any loose ends from the scenery.
		{
			LinkedListNode<TrackTile> node = m_activeTiles.First;
			while (node != null)
			{
				// Next is saved before Remove, because removing a node unlinks it from the list.
				LinkedListNode<TrackTile> nextNode = node.Next;

				TrackTile tile = node.Value;

				// Keeping the previous tile lets the player turn back; everything else, including
				// the old next tile, is rebuilt from the current tile.
				if (tile != m_prevTile && tile != m_currTile)
				{
					DetachTile(tile);
					m_activeTiles.Remove(node);
					yield return null;
				}

				node = nextNode;
			}
		}

		bool bTransitionSpawned = false;

		// Grow the track.
		if (m_eMode == EMode.k_eTutorial)
		{
			for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
			{
				TrackTile.EAnchorType exit = (TrackTile.EAnchorType)i;
				// South and east exits move forward through the tutorial list, while north and
				// west move back; at index 2, a south exit wants entry 3 and a north exit wants
				// entry 1.
				if (m_currTile.HasAnchor(exit) && !m_currTile.HasAttachedTile(exit))
				{
					// Get the tile index depending on which way we're going.
					int nIndex = (exit == TrackTile.EAnchorType.k_eSouth || exit == TrackTile.EAnchorType.k_eEast)
							   ? m_nTileIndex + 1
							   : m_nTileIndex - 1;

					if (m_bTutorialTilesLoop)
					{
						if (nIndex < 0)
						{
							// Loop back to the other end
							nIndex += m_nTutorialTiles.Length;
						}
						else if (nIndex == m_nTutorialTiles.Length)
						{
							// Loop back to the front
							nIndex -= m_nTutorialTiles.Length;
						}
					}

					// Without looping, indices off either end are skipped, leaving that anchor
					// empty.
					if (0 <= nIndex && nIndex < m_nTutorialTiles.Length)
					{
						// Get the next tile, or for the special case where
						// there are only two tutorial tiles, just use the previous tile.
						TrackTile newTile = (m_nTutorialTiles.Length > 2)
										  ? PickTutorialTile(nIndex)
										  : m_prevTile;

						if (newTile != null)
						{
							// If we're going back on ourselves, unplug the previous tile.
							if (newTile == m_prevTile)
							{
								// A tile can hang in only one place, so reusing the previous tile
								// first unplugs it from behind.
								DetachTile(m_prevTile);
								m_prevTile = null;
							}

							newTile.TrackIndex = nIndex;
							AttachTile(newTile, exit);

							// Display the blockers after we've spawned the next tile.
							if (nIndex == m_nTutorialTiles.Length-1 && !m_bTutorialTilesLoop)
							{
								m_currTile.ActivateBlockers(exit);
							}
						}
					}
				}
			}
		}
		else if (m_eMode != EMode.k_ePremade)
		{
			for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
			{
				// Only update exits that aren't yet attached.
				TrackTile.EAnchorType exit = (TrackTile.EAnchorType)k_anchorAttachOrder[i];
				if (m_currTile.HasAnchor(exit) && !m_currTile.HasAttachedTile(exit))
				{
					TrackTile.EAnchorType entry = TrackTile.OppositeAnchor(exit);

					TrackTile newTile = null;
					// A transition is tried only once the countdown has run out and the current
					// tile isn't a transition. From the main set it is also capped by
					// m_nMaxTransitionAttempts, and it needs an inactive set that isn't unloading.
					if (!m_currTile.IsTransition && m_nTilesTillTransition <= 0)
					{
						if (m_activeTileSet.SourceIndex != 0 || m_nTransitionAttempts < m_nMaxTransitionAttempts)
						{
							if (m_inactiveTileSet != null && !m_inactiveTileSet.IsUnloading)
							{
								newTile = PickTransitionTile(entry);
								if (newTile != null)
								{
									bTransitionSpawned = true;
								}
							}
						}
					}

					if (newTile == null)
					{
						TileSet tileSet = null;

						// From a transition tile, exits flagged as transition anchors lead into
						// the main set (source index 0) and the other exits lead into the other
						// set, whichever of the two is active.
						if (m_currTile.IsTransition)
						{
							bool bIsTransitionAnchor = m_currTile.IsTransitionAnchor(exit);
							TileSet baseTileSet = m_activeTileSet;
							TileSet otherTileSet = m_inactiveTileSet;
							if (m_activeTileSet.SourceIndex != 0)
							{
								baseTileSet = m_inactiveTileSet;
								otherTileSet = m_activeTileSet;
							}

							tileSet = bIsTransitionAnchor ? baseTileSet : otherTileSet;

							// Code below modelled on TrackRandomiserBranching::PickRandomTile()

							int nNumCandidateTiles = 0;
							if (tileSet != null)
							{
								foreach (TrackTile tile in tileSet.Tiles)
								{
									if (tile != null && !tile.IsActive && tile.HasAnchor(entry) && !tile.IsTransition)
									{
										m_candidateTiles[nNumCandidateTiles++] = tile;
									}
								}
							}

							// Uniform pick among unused, non-transition tiles of the chosen set
							// that have the matching entry anchor.
							if (nNumCandidateTiles != 0)
							{
								newTile = m_candidateTiles[Random.Range(0, nNumCandidateTiles)];
							}
						}
						else if (m_currTile.Type == TrackTile.ETileType.k_eWater)
						{
							newTile = PickRandomTile(entry);
						}
						else if (m_eMode == EMode.k_eStartOnly)
						{
							newTile = PickStraightTile();
						}
						else if (m_eMode == EMode.k_eStraightOnly)
						{
							// Straight-only mode reuses the previous tile, which is unplugged
							// below and attached ahead, so two tiles leapfrog.
							newTile = m_prevTile;
						}
						else if (m_eMode == EMode.k_eSimple)
						{
							newTile = PickSimpleTile(entry);
						}
						else if (!m_activeTileSet.IsFullyLoaded)
						{
							// Until we're fully loaded, we should only have straight sections.
							newTile = PickStraightTile();
						}
						else
						{
							newTile = PickDirectedTile(entry);
						}
					}

					if (newTile != null)
					{
						// If we're going back on ourselves, unplug the previous tile.
						if (newTile == m_prevTile)
						{
							DetachTile(m_prevTile);
							m_prevTile = null;
						}

						AttachTile(newTile, exit);
					}

					// Yields after every free anchor, even when no tile was found.
					yield return null;
				}
			}

			// Each pass that placed a transition from the main set counts as one attempt. Reaching
			// the limit flags the inactive set for unloading, and UnloadInactiveTileSet then rolls
			// a new countdown.
			if (bTransitionSpawned && m_activeTileSet.SourceIndex == 0)
			{
				if (++m_nTransitionAttempts == m_nMaxTransitionAttempts)
				{
					m_bUnloadInactive = true;
				}
			}
		}
		else if (m_nTileIndex != m_premadeTrack.m_tiles.Length - 1)
		{
			// Every anchor whose m_connectedTiles entry isn't -1 gets that layout tile, and the
			// one matching m_exit becomes m_nextTile. Nothing grows once the last layout entry is
			// reached.
			PremadeTrack.Tile tileData = m_premadeTrack.m_tiles[m_nTileIndex];
			for( int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++ )
			{
				// Only update exits that aren't yet attached.
				TrackTile.EAnchorType exit = (TrackTile.EAnchorType)i;
				int nConnectedTileIndex = tileData.m_connectedTiles[i];
				
				if( m_currTile.HasAnchor(exit)
					&& !m_currTile.HasAttachedTile( exit )
					&& nConnectedTileIndex != -1)
				{
					TrackTile newTile = PickTrackTile(nConnectedTileIndex);
					newTile.TrackIndex = nConnectedTileIndex;

					AttachTile(newTile, exit);

					ActivateBlockers(newTile);


					// get the next tile for this track.
					if (i == tileData.m_exit)
					{
						m_nextTile = newTile;
					}

					yield return null;
				}
			}
		}

		// Reported even when no tile was attached.
		OnTileReady(m_currTile);

		m_bUpdating = false;
	}


	/// <summary>
	/// Joins the tile to m_currTile at the given exit, prepares it and links roads when both tiles
	/// have them. Listeners get the opposite of the exit, which is the side the new tile was
	/// entered from.
	/// </summary>
	void AttachTile(TrackTile tile, TrackTile.EAnchorType exit)
	{
		// Add the tile to the active list.
		m_activeTiles.AddLast(tile);

		// Mark them as connected.
		m_currTile.Attach(tile, exit, true);
		tile.Prepare();

		// Attach the road network.
		if (m_currTile.HasRoads && tile.HasRoads)
		{
			m_roadNetwork.ConnectTile(m_currTile, tile, exit);
		}

		// Find the reciprocal anchor type.
		TrackTile.EAnchorType anchorType = TrackTile.OppositeAnchor(exit);

		// Notify listeners.
		OnTileAttached(tile, anchorType);
	}


	/// <summary>
	/// Reverses AttachTile. A visible tile is first sent the same exit and unapproach pair that
	/// Update sends. Then blockers (premade and tutorial only), roads and links are removed before
	/// the tile is deactivated and reported detached.
	/// </summary>
	void DetachTile(TrackTile tile)
	{
		if (tile.gameObject.activeSelf)
		{
			// Notify tile.
			tile.OnApproachExit();

			// Notify listeners.
			TrackTile.EAnchorType detachAnchor = tile.GetDetachAnchor();
			OnTileUnapproached(tile, detachAnchor);
		}

		if (m_eMode == EMode.k_ePremade || m_eMode == EMode.k_eTutorial)
		{
			DeactivateBlockers(tile);
		}

        if (tile.HasRoads)
        {
            m_roadNetwork.DisconnectTile(tile);
        }

		tile.Detach();
		tile.Deactivate();

		// Notify listeners.
		OnTileDetached(tile);
	}


	/// <summary>
	/// Steers toward m_targetPoint. For each free candidate it measures the target from where the
	/// candidate's far edge would lie, and keeps the tile if any exit other than its entry faces
	/// that way. If none qualify, it returns the tile with the best-aligned exit by dot product, or
	/// null after dumping state.
	/// </summary>
	TrackTile PickDirectedTile(TrackTile.EAnchorType entry)
	{
		// First see if we're travelling just like we said we would.
		if (m_currTile.Checkpoint)
		{
			// This is an explicit checkpoint, travel as normal.
			return PickRandomTile(entry);
		}

		TrackTile.EAnchorType opposite = TrackTile.OppositeAnchor(entry);
		int entryMask = (int)entry;
		int entryBit = 1 << entryMask;

		Vector3 vForward = TrackTile.AnchorDir(TrackTile.OppositeAnchor(entry));
		Vector3 vTargetDir = m_targetPoint - m_currTile.collider.bounds.center;
		int nOptimalCount = 0;

		// Gather up the tiles which point us in the right direction.
		// Case below is to track the closest backwards tile, in case we have no choice but to reverse.
		TrackTile bestAlternativeTile = null;
		float fBestSharpness = float.NegativeInfinity;
		foreach (var tile in m_activeTileSet.Tiles)
		{
			if (tile != null && !tile.IsActive)
			{
				if (!tile.IsTransition && tile.HasAnchor(entry))
				{
					// Depth is the tile's extent along travel: Width when entering from east or
					// west, otherwise Height. Subtracting it measures the target from the
					// candidate's far edge.
					float fDepth = (entry == TrackTile.EAnchorType.k_eEast || entry == TrackTile.EAnchorType.k_eWest) ? tile.Width : tile.Height;
					Vector3 vPositionedTarget = vTargetDir - vForward * fDepth;
					int exits = TrackTile.GetAnchorMaskFromDirection(vPositionedTarget);
					// Clearing the entry bit stops a tile from qualifying just by pointing back
					// the way it came.
					exits &= ~entryBit;

					if (tile.HasAnyAnchor(exits))
					{
						m_candidateTiles[nOptimalCount++] = tile;
					}
					else if (nOptimalCount == 0)
					{
						// The target tile couldn't find a way forwards, so find the best alternative.
						for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
						{
							// Alternatives are only tracked until the first good tile is found,
							// after which they are never returned.
							if (i != entryMask && tile.HasAnchor((TrackTile.EAnchorType)i))
							{
								float fSharpness = Vector3.Dot(TrackTile.AnchorDir((TrackTile.EAnchorType)i), vPositionedTarget);
								if (fSharpness > fBestSharpness)
								{
									bestAlternativeTile = tile;
									fBestSharpness = fSharpness;
								}
							}
						}
					}
				}
			}
		}

		// Fallback case
		if (nOptimalCount == 0)
		{
			if (bestAlternativeTile == null)
			{
				DumpTileState();
			}

			return bestAlternativeTile;
		}

		int nTileIndex = Random.Range(0, nOptimalCount);
		return m_candidateTiles[nTileIndex];
	}


	/// <summary>
	/// Uniform pick among unused, non-transition active-set tiles with the given entry anchor.
	/// Matches go into the shared m_candidateTiles buffer, so each call overwrites the previous
	/// call's candidates.
	/// </summary>
	TrackTile PickRandomTile(TrackTile.EAnchorType entry)
	{
		// Gather up the tiles which can fit in that location.
		int nNumCandidateTiles = 0;
		foreach (var tile in m_activeTileSet.Tiles)
		{
			if (tile != null && !tile.IsActive && !tile.IsTransition && tile.HasAnchor(entry))
			{
				m_candidateTiles[nNumCandidateTiles++] = tile;
			}
		}

		if (nNumCandidateTiles == 0)
		{
			return null;
		}

		return m_candidateTiles[Random.Range(0, nNumCandidateTiles)];
	}


	/// <summary>
	/// Same as PickRandomTile, but limited to tiles with exactly two anchors, so no junctions.
	/// </summary>
	TrackTile PickSimpleTile(TrackTile.EAnchorType entry)
	{
		// Gather up the tiles which can fit in that location.
		int nNumCandidateTiles = 0;
		foreach (var tile in m_activeTileSet.Tiles)
		{
			if (tile != null && !tile.IsActive && !tile.IsTransition && tile.HasAnchor(entry) && tile.NumAnchors == 2)
			{
				m_candidateTiles[nNumCandidateTiles++] = tile;
			}
		}

		if (nNumCandidateTiles == 0)
		{
			return null;
		}

		return m_candidateTiles[Random.Range(0, nNumCandidateTiles)];
	}


	/// <summary>
	/// Ignores direction and picks among start tiles. Used in start-only mode and while the active
	/// set is still loading.
	/// </summary>
	TrackTile PickStraightTile()
	{
		// Gather up the straight tiles.
		int nNumCandidateTiles = 0;
		foreach (var tile in m_activeTileSet.Tiles)
		{
			if (tile != null && !tile.IsActive && !tile.IsTransition && tile.IsStartTile)
			{
				m_candidateTiles[nNumCandidateTiles++] = tile;
			}
		}

		if (nNumCandidateTiles == 0)
		{
			return null;
		}

		return m_candidateTiles[Random.Range(0, nNumCandidateTiles)];
	}


	/// <summary>
	/// From the main set, a tile qualifies when its TransitionMask has the entry bit; from another
	/// set, it must be its NonTransitionMask. An entry value of 2, for example, tests bit 1
	/// &lt;&lt; 2 = 4.
	/// </summary>
	TrackTile PickTransitionTile(TrackTile.EAnchorType entry)
	{
		// Gather up the tiles which can fit in that location.
		int bit = 1 << (int)entry;
		bool bSourceIndex = m_activeTileSet.SourceIndex == 0;

		int nNumCandidateTiles = 0;
		foreach (var tile in m_transitionTiles)
		{
			if (!tile.IsActive)
			{
				int nMask = bSourceIndex ? tile.TransitionMask : tile.NonTransitionMask;
				if ((nMask & bit) != 0)
				{
					m_candidateTiles[nNumCandidateTiles++] = tile;
				}
			}
		}

		// If we ended up with no candidates for transition, let the caller progress as normal
		if (nNumCandidateTiles == 0)
		{
			return null;
		}

		// If we have candidate tiles, return one of those
		return m_candidateTiles[Random.Range(0, nNumCandidateTiles)];
	}


	/// <summary>
	/// Returns the first active-set tile whose name contains the given text, or null.
	/// </summary>
	TrackTile FindTile(string name)
	{
		foreach (var tile in m_activeTileSet.Tiles)
		{
			if(tile.name.Contains(name))
			{
				return tile;
			}
		}
		return null;
	}


	/// <summary>
	/// Maps a premade layout index to a tile: the entry's m_tileSet selects the active or the
	/// inactive set, and m_tile indexes into it.
	/// </summary>
	TrackTile PickTrackTile(int nIndex)
	{
		PremadeTrack.Tile nextTile = m_premadeTrack.m_tiles[nIndex];
		return m_activeTileSet.SourceIndex == nextTile.m_tileSet
			 ? m_activeTileSet.Tiles[nextTile.m_tile]
			 : m_inactiveTileSet.Tiles[nextTile.m_tile];
	}


	/// <summary>
	/// Tutorial list entries are indices into the active set's tiles.
	/// </summary>
	TrackTile PickTutorialTile(int nIndex)
	{
		return m_activeTileSet.Tiles[m_nTutorialTiles[nIndex]];
	}


	/// <summary>
	/// A new tutorial list rebuilds the track only once it has started; otherwise the track
	/// starts later from the loaded tiles.
	/// </summary>
	protected override void OnChangeTutorialTiles()
	{
		if (m_activeTileSet != null && m_activeTiles != null)
		{
			ResetTrack();
		}
	}


	/// <summary>
	/// Detaches every tile before clearing the list, then starts over through StartTrack.
	/// </summary>
	void ResetTrack()
	{
		foreach (TrackTile tile in m_activeTiles)
		{
			DetachTile(tile);
		}
		m_activeTiles.Clear();

		StartTrack();
	}


	// For debugging.
	public override void DumpTileState()
	{
		Debug.Log("***************************************************************************");
		Debug.Log("Randomiser: " + m_activeTiles.Count + " placed");
		Debug.Log("Current tile: " + ((m_currTile != null) ? m_currTile.gameObject.name : "NONE") + " Previous: " + ((m_prevTile != null) ? m_prevTile.gameObject.name : "NONE"));
		foreach (TrackTile tile in m_activeTiles)
		{
			Debug.Log("*** Tile state for " + tile.gameObject.name + ":");
			Debug.Log("Visible: " + tile.gameObject.activeSelf);
			Debug.Log("Entry anchor: " + tile.EntryAnchor + " exit: " + tile.ExitAnchor);

			for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
			{
				TrackTile.EAnchorType type = (TrackTile.EAnchorType)i;
				if (tile.HasAnchor(type))
				{
					TrackTile attachedTile = tile.GetAttachedTile(type);
					Debug.Log("Attached tile on " + type + ": " + ((attachedTile != null) ? attachedTile.gameObject.name : "NONE"));
				}
			}
		}
		Debug.Log("***************************************************************************");
	}


	/// <summary>
	/// Leaving straight-only or tutorial mode regrows the track at once, so new exits follow the
	/// new mode. If a coroutine is already running, m_bUpdate stays set for Update to pick up.
	/// </summary>
	protected override void OnChangeMode(TileRandomiser.EMode oldMode)
	{
		if (oldMode == m_eMode)
		{
			return;
		}

		if ((oldMode == EMode.k_eStraightOnly || oldMode == EMode.k_eTutorial))
		{
			m_bUpdate = true;
			if (!m_bUpdating)
			{
				m_bUpdate = false;
				StartCoroutine(UpdateTrack());
			}
		}
	}


	/// <summary>
	/// Detaches all tiles, then moves every loaded set and its tiles under a new object that
	/// survives scene loads, and hands the sets to a TilePreload. The active and inactive
	/// references are cleared without destroying anything, since the preload now holds the sets.
	/// </summary>
	public override TilePreload CreatePreload()
	{
		foreach( TrackTile tile in m_activeTiles )
		{
			DetachTile(tile);
		}
		m_activeTiles.Clear();

		GameObject preloadObject = new GameObject("TilePreload");
		DontDestroyOnLoad(preloadObject);

		TilePreload preload = preloadObject.AddComponent<TilePreload>();

		TileSet[] tileSets = TileSetStreamer.Get.TileSets;
		foreach( TileSet tileSet in tileSets )
		{
			if( tileSet != null )
			{
				tileSet.transform.parent = preload.transform;

				foreach( TrackTile tile in tileSet.Tiles )
				{
					if( tile != null )
					{
						tile.transform.parent = preload.transform;
					}
				}
			}
		}

		preload.TileSets = tileSets;

		// Null out references, but don't destroy the game object.
		m_activeTileSet = null;
		m_inactiveTileSet = null;

		return preload;
	}


	/// <summary>
	/// In tutorial mode, exitFlags is a bitmask over anchors where bit i caps anchor i; for
	/// example, 5 (binary 101) caps anchors 0 and 2. In other modes the premade layout decides and
	/// exitFlags is ignored.
	/// </summary>
	void ActivateBlockers(TrackTile tile, int exitFlags = 0)
	{
		if (m_eMode == EMode.k_eTutorial)
		{
			// What we activate here depends on the exit, which we pass in as a bitmask
			int exitBit = 1;

			for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
			{
				if ((exitBit & exitFlags) != 0)
				{
					tile.ActivateBlockers((TrackTile.EAnchorType)i);
				}
				exitBit <<= 1;
			}
		}
		else
		{
			PremadeTrack.Tile tileData = m_premadeTrack.m_tiles[tile.TrackIndex];
			for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
			{
				TrackTile.EAnchorType anchor = (TrackTile.EAnchorType)i;

				// Only add blockers to missing anchors.
				if( tile.HasAnchor( anchor ) &&
					i != tileData.m_entry &&
					i != tileData.m_exit )
				{
					tile.ActivateBlockers(anchor);
				}
			}
		}
	}


	/// <summary>
	/// HasBlockers is checked first so that only anchors which actually carry blockers are cleared.
	/// </summary>
	void DeactivateBlockers(TrackTile tile)
	{
		for (int i = 0; i < (int)TrackTile.EAnchorType.COUNT; i++)
		{
			TrackTile.EAnchorType anchor = (TrackTile.EAnchorType)i;

			// Only remove blockers from existing anchors, which had blockers.
			if (tile.HasAnchor(anchor) && tile.HasBlockers(anchor))
			{
				tile.DeactivateBlockers(anchor);
			}
		}
	}


	/// <summary>
	/// Pops the top of the free stack and nulls its slot; returns null when the pool is empty or
	/// was never allocated.
	/// </summary>
	public override GameObject AllocBlocker()
	{
		if (m_nNumFreeBlockers == 0)
		{
			return null;
		}

		GameObject obj = m_blockers[--m_nNumFreeBlockers];
		m_blockers[m_nNumFreeBlockers] = null;
		return obj;
	}


	/// <summary>
	/// Deactivates the object and pushes it back. Each object must have come from AllocBlocker and
	/// be returned only once, or the stack overruns m_blockers or holds duplicates.
	/// </summary>
	public override void FreeBlocker(GameObject obj)
	{
		obj.SetActive(false);
		m_blockers[m_nNumFreeBlockers++] = obj;
	}


	/// <summary>
	/// Makes the streamer's first two sets the active and inactive ones, then starts the track.
	/// This is how premade tracks start, since TileSetLoaded doesn't start them.
	/// </summary>
	void TrackReady(object sender, System.EventArgs e)
	{
		m_activeTileSet = m_tileSetStreamer.TileSets[0];
		m_inactiveTileSet = m_tileSetStreamer.TileSets[1];

		StartTrack();
	}


	void TrackLoaded(object sender, System.EventArgs e)
	{
	}
}
