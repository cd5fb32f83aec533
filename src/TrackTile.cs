/*
 * Represents one placeable tile of track. Up to four compass anchors link it to neighbouring
 * tiles, road AI junctions and sections are shared across those links, and props are streamed in
 * and out cell by cell as a sphere collider reported to OnApproachStay moves over the tile.
 * AddedToScene must run first to set up the collider reference, neighbour slots, traffic list and
 * queues; Prepare then fixes the tile origin and ground collision, and Deactivate undoes it.
 * Attach and Detach keep the neighbour arrays of both tiles mutual, while ConnectRoads and
 * DisconnectRoads share junctions by writing into each tile's m_roadJunctions. OnApproachStay
 * turns prop-tree leaf changes into activation and deactivation queues, which two coroutines drain
 * one cell per frame through ActivateCell and DeactivateCell.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System;

public class TrackTile : MonoBehaviour
{
	// Constants
	public const int k_nMaxAnchors = 4;
	/// <summary>
	/// Unit directions indexed by the integer value of EAnchorType, so entry 2 is west (-X) and
	/// entry 3 is south (-Z), following the enum rather than compass order.
	/// </summary>
	private static readonly Vector3[] k_anchorDir = 
	{
		new Vector3(0, 0, 1),
		new Vector3(1, 0, 0),
		new Vector3(-1, 0, 0),
		new Vector3(0, 0, -1),
	};

	// Members
	public int m_nIndex = -1;
	/// <summary>
	/// Taken from this object in AddedToScene; its bounds drive anchor classification, the tile
	/// origin and the player containment test.
	/// </summary>
	private BoxCollider m_collider;
	private Cutscene m_introCutscene;
	/// <summary>
	/// Neighbour per anchor slot, indexed by EAnchorType; Attach and Detach write both this array
	/// and the neighbour's opposite slot so links stay mutual.
	/// </summary>
	private TrackTile[] m_attachedTiles;
	/// <summary>
	/// Parent TileSet found in AddedToScene; null marks a tile handed to the streamer instead. It
	/// is also the pool that props go through and the counter for active tiles.
	/// </summary>
	private TileSet m_tileSet;

	// Anchor state
	private EAnchorType m_entryAnchor = EAnchorType.k_eNone;
	/// <summary>
	/// Set by ExitedTo as the path moves between tiles and reset to k_eNone by Deactivate.
	/// </summary>
	private EAnchorType m_exitAnchor = EAnchorType.k_eNone;

	// Public fields
	public bool m_bTransition;
	public ETileType m_eType;
	public float m_fHeight;
	public float m_fWidth;
	public bool m_bExcludeFromRandomiser;

	// Road A.I.
	public RoadAISection[] m_roadSections;
	public RoadAIJunction[] m_roadJunctions;

	// Anchor management
	public enum EAnchorType
	{
		k_eNone = -1, // Safe value for default states

		// Compass facing
		k_eNorth = 0,
		k_eEast = 1,
		k_eSouth = 3, //3 - 2 = 1 So add one to south to match east
		k_eWest = 2, //3 - 1 = 2 So take one from west to match east
		/// <summary>
		/// Equals k_nMaxAnchors and is also what OppositeAnchor returns for k_eNone.
		/// </summary>
		COUNT = 4,
	}

	public enum ETileType
	{
		k_eLand = 0,
		k_eWater = 1,
	}

	/// <summary>
	/// Indexed by EAnchorType; a null entry means the tile has no anchor on that side.
	/// </summary>
	public AnchorGizmo[] m_anchors;
	/// <summary>
	/// One bit per anchor, bit n for EAnchorType value n, so North|South is 1+8 and East|West is
	/// 2+4.
	/// </summary>
	public int m_nAnchorMask;
	/// <summary>
	/// Bits of anchors that are transitions; NonTransitionMask removes these bits from
	/// m_nAnchorMask.
	/// </summary>
	public int m_nTransitionMask;
	public int m_nNumAnchors;
	private bool m_bDynamicPropsCreated;

	// Exit lookup
	public int[] m_nExitJunctionOffsets;
	/// <summary>
	/// Both offset arrays are indexed by anchor: an anchor's exits run from its offset up to the
	/// next anchor's offset, so the junction offsets need one more entry than there are anchors.
	/// For junction offsets {0,2,2,3,5}, North owns junctions 0 and 1, East none, West junction 2
	/// and South junctions 3 and 4.
	/// </summary>
	public int[] m_nExitSectionOffsets;

	// Static references
	public int m_nNumStaticJunctions;

	// Handling traffic
	private bool m_bTraffic;
	/// <summary>
	/// Traffic registered on this tile through AddTraffic; Update drives it only while approached,
	/// and OnDisable returns every entry to its factory.
	/// </summary>
	private LinkedList<TrafficAI> m_traffic;

	// Positional information
	private Vector3 m_tileOrigin;
	/// <summary>
	/// Minimum corner of the collider in world X/Z, set in Prepare; prop-tree queries and cell
	/// indices are relative to it.
	/// </summary>
	private Vector2 m_tileOrigin2d;

	// Streaming
	private bool m_bApproached;
	private bool m_bActive;
	/// <summary>
	/// Cell indices awaiting activation or deactivation; OnCellEnter and OnCellExit move an index
	/// between them and two coroutines consume one per frame.
	/// </summary>
	private LinkedList<int> m_activationQueue;
	private LinkedList<int> m_deactivationQueue;
	private int m_nTrackIndex;

	// Exit junctions
	public bool m_bAutoExits;

	// Roadblocks
	public RoadblockPoint[] m_roadblockPoints;
	public SpikeStripPoint[] m_spikeStripPoints;

	// Abandoned vehicle swap
	public VehicleSwapPoint[] m_vehicleSwapPoints;

	// Attack A.I
	public AttackAISpawnPoint[] m_attackAISpawnPoints;

	// Intro for camera tiles
	public Cutscene[] m_introCutscenes;

	// Blockers
	private GameObject[] m_customBlockers;

	// Skidmarks
	private Skidmarks m_skidmarks;

	// Dynamic tile streaming
	public string m_sTileSetID;

	// Static data
	public int m_nXCells;
	public int m_nZCells;
	public float m_fCellXSize;
	/// <summary>
	/// Grid of m_nXCells by m_nZCells cells, each m_fCellXSize by m_fCellZSize, addressed row-major
	/// by ComputeCellIndexLocal.
	/// </summary>
	public float m_fCellZSize;

	// The props themselves
	public GameObject[] m_props;

	// Parent object for props, to allow easy disabling of all props
	public GameObject m_propRoot;

	// Dynamic prop data (e.g. the previous positions of props if we've moved them)
	[Serializable]
	public class Prop
	{
		/// <summary>
		/// The high bit is used as a broken flag, leaving the low 31 bits as the real prefab index.
		/// </summary>
		public int m_nPrefabIndex;
		public int m_nClusterIndex;
		public Vector3 m_position;
		public Quaternion m_orientation;

		/// <summary>
		/// Strips the broken flag, e.g. 0x80000005 gives 5.
		/// </summary>
		public int SafePrefabIndex { get { return m_nPrefabIndex & 0x7fffffff; } }
		/// <summary>
		/// A set high bit makes the int negative, which is how the flag is tested.
		/// </summary>
		public bool Broken { get { return m_nPrefabIndex < 0; } }
		public void Break() { m_nPrefabIndex |= unchecked((int)0x80000000); }
		public void Unbreak() { m_nPrefabIndex &= 0x7fffffff; }
	}
	/// <summary>
	/// Parallel to m_props: entry i holds the saved prefab, cluster, position and rotation used to
	/// recreate prop i after it has been pooled.
	/// </summary>
	public Prop[] m_dynamicProps;

	// Other stuff
	public TelegraphWire[] m_telegraphWires;
	public PropCluster[] m_propClusters;

	// Collision
	public GameObject[] m_collision;
	/// <summary>
	/// The first m_nNumGroundCollisions entries of m_collision are ground, enabled in Prepare; the
	/// rest are enabled by ActivateCoroutine and disabled in OnApproachExit.
	/// </summary>
	public int m_nNumGroundCollisions;

	// Merge tiles
	public TileSplitter[] m_splitters;

	// Prop optimisation
	public AABBTree m_propTree;
	public int m_nCellPropMax = 32;

	// Simple static methods
	public static EAnchorType OppositeAnchor(EAnchorType anchorType)
	{
		// Works because opposite anchors sum to 3: North 0 gives South 3, East 1 gives West 2.
		// k_eNone (-1) yields 4, the COUNT value.
		return (EAnchorType)(3 - (int)anchorType);
	}

	/// <summary>
	/// Quarter turn anticlockwise seen from above; anything other than the four compass values
	/// gives k_eNone.
	/// </summary>
	public static EAnchorType RotateLeft(EAnchorType anchorType)
	{
		switch (anchorType)
		{
			case EAnchorType.k_eNorth: return EAnchorType.k_eWest;
			case EAnchorType.k_eEast: return EAnchorType.k_eNorth;
			case EAnchorType.k_eSouth: return EAnchorType.k_eEast;
			case EAnchorType.k_eWest: return EAnchorType.k_eSouth;
		}

		return EAnchorType.k_eNone;
	}

	public static EAnchorType RotateRight(EAnchorType anchorType)
	{
		switch (anchorType)
		{
			case EAnchorType.k_eNorth: return EAnchorType.k_eEast;
			case EAnchorType.k_eEast: return EAnchorType.k_eSouth;
			case EAnchorType.k_eSouth: return EAnchorType.k_eWest;
			case EAnchorType.k_eWest: return EAnchorType.k_eNorth;
		}

		return EAnchorType.k_eNone;
	}

	/// <summary>
	/// Integer form of OppositeAnchor for array slots, e.g. slot 1 (East) pairs with slot 2 (West).
	/// </summary>
	public static int OppositeAnchorIndex(int nIndex)
	{
		return (3 - nIndex);
	}

	/// <summary>
	/// k_eNone or COUNT index outside the four-entry table and throw IndexOutOfRangeException.
	/// </summary>
	public static Vector3 AnchorDir(EAnchorType anchorType)
	{
		return k_anchorDir[(int)anchorType];
	}

	/// <summary>
	/// Names each set bit among the low four in enum order, joined by "|". For example, mask 9
	/// gives "k_eNorth|k_eSouth", bits above 3 are ignored, and 0 gives an empty string.
	/// </summary>
	public static string AnchorMaskToString(int nMask)
	{
		StringBuilder kString = new StringBuilder(32);

		for (int i = 0; i < k_nMaxAnchors; ++i)
		{
			int nTestMask = (1 << i);
			if ((nMask & nTestMask) != 0)
			{
				EAnchorType anchor = (EAnchorType)i;

				if (kString.Length != 0)
				{
					kString.Append("|");
				}

				kString.Append(anchor.ToString());
			}
		}

		return kString.ToString();
	}

	private static int Clamp(int x, int min, int max)
	{
		return Math.Min(Math.Max(x, min), max);
	}

	// Instance properties
	public BoxCollider TileCollider { get { return m_collider; } }
	public bool IsTransition { get { return m_bTransition; } }
	/// <summary>
	/// True for the two opposite-pair masks, North+South (1+8) or East+West (2+4); any extra anchor
	/// makes it false.
	/// </summary>
	public bool IsStraight { get { return m_nAnchorMask == 1 + 8 || m_nAnchorMask == 4 + 2; } }
	/// <summary>
	/// Only the North+South shape counts as a start tile.
	/// </summary>
	public bool IsStartTile { get { return m_nAnchorMask == 1 + 8; } }
	public int AnchorMask { get { return m_nAnchorMask; } }
	public int NumAnchors { get { return m_nNumAnchors; } }
	/// <summary>
	/// Clears the entry anchor's bit, e.g. mask 11 with entry South (bit 8) gives 3. With no entry
	/// (-1) the shift count is masked to 31, so only the sign bit is cleared and all anchor bits
	/// survive.
	/// </summary>
	public int ExitMask { get { return (m_nAnchorMask & ~(1 << (int)m_entryAnchor)); } }

	public IEnumerable<RoadAISection> RoadSections { get { return m_roadSections; } }
	public IEnumerable<RoadAIJunction> RoadJunctions { get { return m_roadJunctions; } }
	public int NumRoadSections { get { return m_roadSections.Length; } }
	public int NumRoadJunctions { get { return m_roadJunctions.Length; } }
	public int TotalJunctions { get { return m_roadJunctions.Length; } }

	public EAnchorType EntryAnchor { get { return m_entryAnchor; } }
	public EAnchorType ExitAnchor { get { return m_exitAnchor; } }

	public bool TrafficEnabled { get { return m_bTraffic; } set { m_bTraffic = value; } }
	public IEnumerable<TrafficAI> TrafficList { get { return m_traffic; } }

	public int NumRoadblockPoints { get { return m_roadblockPoints.Length; } }
	public int NumSpikeStripPoints { get { return m_spikeStripPoints.Length; } }
	public int NumVehicleSwapPoints { get { return m_vehicleSwapPoints.Length; } }
	public int NumAttackAISpawnPoints { get { return m_attackAISpawnPoints.Length; } }

	public float Width { get { return m_fWidth; } }
	public float Height { get { return m_fHeight; } }

	public bool Checkpoint { get; set; }

	public TileSet TileSet
	{
		get { return m_tileSet; }
		set { m_tileSet = value; }
	}

	public string TileSetID { get { return m_sTileSetID; } }
	public bool IsDynamic
	{
		// Depends only on whether a tile set ID string was assigned, not on its content.
		get { return (m_sTileSetID != null); }
	}

	public bool HasRoads
	{
		get { return (NumRoadSections != 0); }
	}

	public ETileType Type
	{
		get { return m_eType; }
	}

	public RoadblockPoint[] RoadblockPoints
	{
		get { return m_roadblockPoints; }
	}

	public SpikeStripPoint[] SpikeStripPoints
	{
		get { return m_spikeStripPoints; }
	}

	public VehicleSwapPoint[] VehicleSwapPoints
	{
		get { return m_vehicleSwapPoints; }
	}

	public AttackAISpawnPoint[] AttackAISpawnPoints
	{
		get { return m_attackAISpawnPoints; }
	}

	public int TransitionMask
	{
		get { return m_nTransitionMask; }
	}

	public int NonTransitionMask
	{
		get { return (m_nAnchorMask & ~m_nTransitionMask); }
	}

	public bool IsActive
	{
		get { return m_bActive; }
	}

	public Cutscene IntroCutscene
	{
		get { return m_introCutscene; }
	}

	// Index into TileSet for fast find in HashSet
	public int Index
	{
		get { return m_nIndex; }
	}

	// Index into TileStreamer ActiveTrack for fast removal of track tile
	public int TrackIndex
	{
		get { return m_nTrackIndex; }
		set { m_nTrackIndex = value; }
	}

	public GameObject[] CustomBlockers
	{
		get { return m_customBlockers; }
		set { m_customBlockers = value; }
	}

	public Skidmarks Skidmarks
	{
		get { return m_skidmarks; }
		set { m_skidmarks = value; }
	}

	// Instance methods
	public bool HasAnchor(EAnchorType anchorType)
	{
		// Tests the gizmo slot rather than the mask; k_eNone throws.
		return (m_anchors[(int)anchorType] != null);
	}

	public bool HasAnyAnchor(int nMask)
	{
		return ((m_nAnchorMask & nMask) != 0);
	}

	public Transform GetAnchorTransform(EAnchorType anchorType)
	{
		return m_anchors[(int)anchorType].transform;
	}

	public bool IsTransitionAnchor(EAnchorType anchorType)
	{
		return m_anchors[(int)anchorType].IsTransition;
	}

	public bool HasBlockers(EAnchorType anchorType)
	{
		return m_anchors[(int)anchorType].HasBlockers;
	}

	/// <summary>
	/// Normalises the anchor's offset from the collider centre by the extents so a long thin tile
	/// still classifies by side, then picks the dominant axis. With extents (10,1,20), an offset of
	/// (10,0,10) scales to (1,0,0.5) and is East; equal magnitudes fall to the X branch.
	/// </summary>
	private EAnchorType ClassifyAnchor(AnchorGizmo anchor)
	{
		// Scale the anchor pos down into 0 - 1
		Vector3 anchorPos = anchor.transform.position - m_collider.bounds.center;

		Vector3 scale = m_collider.bounds.extents;
		scale.x = 1.0f / scale.x;
		scale.y = 1.0f / scale.y;
		scale.z = 1.0f / scale.z;

		anchorPos = Vector3.Scale(anchorPos, scale);

		if (Mathf.Abs(anchorPos.z) > Mathf.Abs(anchorPos.x))
		{
			return (anchorPos.z > 0 ? EAnchorType.k_eNorth : EAnchorType.k_eSouth);
		}
		else
		{
			return (anchorPos.x > 0 ? EAnchorType.k_eEast : EAnchorType.k_eWest);
		}
	}

	/// <summary>
	/// Can set one bit on each axis, so a diagonal gives two anchors: (1,0,-1) sets East (2) and
	/// South (8) for mask 10. Zero components add nothing and Y is ignored.
	/// </summary>
	public static int GetAnchorMaskFromDirection(Vector3 dir)
	{
		int nMask = 0;

		if (dir.x > 0.0f)
		{
			nMask |= (1 << (int)EAnchorType.k_eEast);
		}
		else if (dir.x < 0.0f)
		{
			nMask |= (1 << (int)EAnchorType.k_eWest);
		}

		if (dir.z > 0.0f)
		{
			nMask |= (1 << (int)EAnchorType.k_eNorth);
		}
		else if (dir.z < 0.0f)
		{
			nMask |= (1 << (int)EAnchorType.k_eSouth);
		}

		return nMask;
	}

	public int GetNumExits(EAnchorType anchor)
	{
		int nStartAnchor = (int)anchor;
		// Difference between this anchor's offset and the next one, so South reads the fifth entry
		// of the offset array.
		return (int)(m_nExitJunctionOffsets[nStartAnchor + 1] - m_nExitJunctionOffsets[nStartAnchor]);
	}

	/// <summary>
	/// The caller keeps nIndex below GetNumExits(anchor) so the result stays within this anchor's
	/// range.
	/// </summary>
	public RoadAIJunction GetExitJunction(EAnchorType anchor, int nIndex = 0)
	{
		int nOffset = m_nExitJunctionOffsets[(int)anchor] + nIndex;
		return m_roadJunctions[nOffset];
	}

	public RoadAISection GetExitSection(EAnchorType anchor, int nIndex = 0)
	{
		int nOffset = m_nExitSectionOffsets[(int)anchor] + nIndex;
		return m_roadSections[nOffset];
	}

	public TrackTile GetAttachedTile(EAnchorType anchor)
	{
		return m_attachedTiles[(int)anchor];
	}

	/// <summary>
	/// Reverse lookup over the neighbour slots that returns the first match; passing null matches
	/// the first empty slot.
	/// </summary>
	public EAnchorType GetAttachAnchorForTile(TrackTile tile)
	{
		for (int i = 0; i < k_nMaxAnchors; ++i)
		{
			if (m_attachedTiles[i] == tile)
			{
				return (EAnchorType)i;
			}
		}

		return EAnchorType.k_eNone;
	}

	public bool HasAttachedTile(EAnchorType anchor)
	{
		return (m_attachedTiles[(int)anchor] != null);
	}

	/// <summary>
	/// First occupied slot in enum order, or k_eNone when the tile has no neighbours.
	/// </summary>
	public EAnchorType GetDetachAnchor()
	{
		for (int i = 0; i < k_nMaxAnchors; ++i)
		{
			if (m_attachedTiles[i] != null)
			{
				return (EAnchorType)i;
			}
		}

		return EAnchorType.k_eNone;
	}

	/// <summary>
	/// Our exit becomes the slot holding that tile, and the tile's entry becomes the opposite side.
	/// If the tile isn't attached, the loop ends at 4, so our exit becomes COUNT and the
	/// neighbour's entry becomes OppositeAnchor(4), which is k_eNone.
	/// </summary>
	public void ExitedTo(TrackTile tile)
	{
		int i = 0;
		for (; i < k_nMaxAnchors; ++i)
		{
			if (m_attachedTiles[i] == tile)
			{
				break;
			}
		}

		m_exitAnchor = (EAnchorType)i;
		m_entryAnchor = EAnchorType.k_eNone;

		tile.m_entryAnchor = OppositeAnchor(m_exitAnchor);
		tile.m_exitAnchor = EAnchorType.k_eNone;

		OnExit();
	}

	/// <summary>
	/// Walks from the entry junction towards the target. At each junction it picks a linked
	/// section, crosses it to the opposite junction and repeats until it reaches the target index
	/// or a section with no far junction. The result starts with the entry junction and does not
	/// include the target.
	/// </summary>
	public RoadAIJunction[] GetShortestRoadPath(EAnchorType entry, int nEntryIndex, EAnchorType exit, int nExitIndex)
	{
		int nCurrJunction = (int)m_nExitJunctionOffsets[(int)entry] + nEntryIndex;
		int nTargetJunction = (int)m_nExitJunctionOffsets[(int)exit] + nExitIndex;

		List<RoadAIJunction> path = new List<RoadAIJunction>();
		do
		{
			RoadAIJunction junction = m_roadJunctions[nCurrJunction];
			path.Add(junction);

			// Dynamic junctions are built by ConnectRoads with one section per tile, so the one
			// belonging to this tile is chosen; static junctions use a per-target route table
			// giving the section index.
			RoadAISection section = junction.m_linkedRoadSections[0];
			if (junction.IsDynamic)
			{
				// Ensure we pick the correct branch
				if (section.Tile != this)
				{
					section = junction.m_linkedRoadSections[1];
				}
			}
			else
			{
				section = junction.m_linkedRoadSections[junction.m_nJunctionRouteIndex[nTargetJunction]];
			}

			junction = section.GetOppositeJunction(junction);
			if (junction == null)
			{
				break;
			}

			// The next junction's Index is used directly as a position in this tile's
			// m_roadJunctions and compared with the target index.
			nCurrJunction = junction.Index;
		} while (nCurrJunction != nTargetJunction);

		return path.ToArray();
	}

	void Awake()
	{
	}

	void OnDestroy()
	{
	}

	/// <summary>
	/// Destroys the prop tree immediately rather than at frame end and drops the reference.
	/// </summary>
	public void OnDestroyImmediate()
	{
		DestroyImmediate(m_propTree);
		m_propTree = null;
	}

	/// <summary>
	/// Initialises the runtime state the other methods depend on: the collider, empty neighbour
	/// slots, traffic list and both cell queues; traffic starts enabled.
	/// </summary>
	public void AddedToScene()
	{
		if (transform.parent != null)
		{
			m_tileSet = transform.parent.GetComponent<TileSet>();
		}

		m_collider = GetComponent<BoxCollider>();
		m_attachedTiles = new TrackTile[k_nMaxAnchors];
		m_bTraffic = true;
		m_traffic = new LinkedList<TrafficAI>();
		m_activationQueue = new LinkedList<int>();
		m_deactivationQueue = new LinkedList<int>();

		// A tile not parented under a TileSet is handed to the streamer, if one exists, as a
		// dynamic tile.
		if (m_tileSet == null)
		{
			// Register dynamic track tile
			TileSetStreamer streamer = TileSetStreamer.Get;
			if (streamer != null)
			{
				streamer.RegisterDynamicTile(this);
			}
		}
	}

	public void PlayIntro()
	{
		if (m_introCutscenes.Length > 0)
		{
			// Random.Range with ints excludes the upper bound, so any cutscene can be picked. The
			// choice stays in m_introCutscene so Update can hold back traffic while it plays; an
			// empty array leaves the previous value.
			m_introCutscene = m_introCutscenes[UnityEngine.Random.Range(0, m_introCutscenes.Length)];
			if (m_introCutscene != null)
			{
				m_introCutscene.Play();
			}
		}
	}

	void Start()
	{
	}

	/// <summary>
	/// Traffic AI runs only while the tile is approached and no intro cutscene is playing.
	/// </summary>
	void Update()
	{
		if (m_introCutscene == null || !m_introCutscene.IsPlaying())
		{
			if (m_bApproached)
			{
				for (LinkedListNode<TrafficAI> trafficNode = m_traffic.First; trafficNode != null; trafficNode = trafficNode.Next)
				{
					trafficNode.Value.UpdateAI(false);
				}
			}
		}
	}

	/// <summary>
	/// Both queue drains restart each time the tile is enabled, since Unity stops coroutines when
	/// the GameObject is deactivated, as Deactivate does.
	/// </summary>
	void OnEnable()
	{
		StartCoroutine(CellActivationCoroutine());
		StartCoroutine(CellDeactivationCoroutine());
	}

	void OnDisable()
	{
		if (m_traffic != null)
		{
			// The loop ends only if ReturnToFactory removes the AI from this list; otherwise First
			// never changes.
			while (m_traffic.Count != 0)
			{
				TrafficAI ai = m_traffic.First.Value;
				ai.ReturnToFactory();
			}
		}
		m_activationQueue.Clear();
	}

	/// <summary>
	/// Compares squared distances over present anchors only, and returns k_eNone (-1) when the tile
	/// has no anchors.
	/// </summary>
	public EAnchorType ClosestAnchorToPoint(Vector3 pos)
	{
		int nClosestAnchor = -1;
		float fClosestDist = float.PositiveInfinity;

		for (int i = 0; i < k_nMaxAnchors; ++i)
		{
			AnchorGizmo anchor = m_anchors[i];
			if (anchor != null)
			{
				Vector3 anchorDist = anchor.transform.position - pos;
				float fSqrMagnitude = anchorDist.sqrMagnitude;
				if (fSqrMagnitude < fClosestDist)
				{
					nClosestAnchor = i;
					fClosestDist = fSqrMagnitude;
				}
			}
		}

		return (EAnchorType)nClosestAnchor;
	}

	/// <summary>
	/// Marks the tile approached and enables splitters and non-ground collision over several
	/// frames.
	/// </summary>
	public void OnApproachEnter()
	{
		m_bApproached = true;
		StartCoroutine(ActivateCoroutine());
	}

	/// <summary>
	/// Called while the sphere overlaps the tile. It first lets the randomiser switch its current
	/// tile once the player is well inside this one, then queries the prop tree with the sphere's
	/// footprint and queues the cells whose state changed.
	/// </summary>
	public void OnApproachStay(SphereCollider coll)
	{
		GameObject player = LevelManager.GetPlayer1();
		if (player.activeSelf && player.collider.enabled)
		{
			// Tile changed due player movement
			TileRandomiser randomiser = TileRandomiser.Get;
			if (randomiser != null && randomiser.CurrentTile != this)
			{
				Bounds refinedBounds = m_collider.bounds;
				// Bounds.Expand with a negative amount shrinks the size on each axis by 0.1, so
				// the player must be 0.05 inside every face before the tile counts as entered.
				refinedBounds.Expand(-0.1f);
				if (refinedBounds.Contains(player.transform.position))
				{
					randomiser.TileTriggered(this, false);
				}
			}
		}

		// The sphere centre is mapped to tile-local X/Z using the origin from Prepare, so Prepare
		// has to have run first.
		Vector3 worldPos = coll.bounds.center;
		Vector2 worldPos2d = new Vector2(worldPos.x, worldPos.z) - m_tileOrigin2d;

		m_propTree.IntersectCircle(worldPos2d, coll.radius);

		AABBTree.Data[] leaves = m_propTree.Leaves;
		for (int i = 0; i < leaves.Length; ++i)
		{
			// Only transitions are queued, so a cell that stays in range is not queued again on
			// every call.
			if (leaves[i].m_activeThisFrame != leaves[i].m_activeLastFrame)
			{
				if (leaves[i].m_activeThisFrame)
				{
					OnCellEnter(i);
				}
				else
				{
					OnCellExit(i);
				}
			}
		}
	}

	/// <summary>
	/// Returns every live prop to the tile set pool, including moved or broken ones that
	/// DeactivateCell kept. It then clears the tree's active flags and hides non-ground collision
	/// and splitters; ActivateCoroutine sees the cleared flag and stops.
	/// </summary>
	public void OnApproachExit()
	{
		m_bApproached = false;

		for (int i = 0; i < m_props.Length; ++i)
		{
			if (m_props[i] != null)
			{
				PropDamageController propDamage = m_props[i].GetComponent<PropDamageController>();
				if (propDamage != null)
				{
					propDamage.DetachFromCluster();
				}

				// SafePrefabIndex is needed here because a prop whose dynamic entry was marked
				// broken can still be live.
				m_tileSet.FreeProp(m_props[i], m_dynamicProps[i].SafePrefabIndex);
				m_props[i] = null;
			}
		}

		m_propTree.ResetActive();

		// Deactivate all none ground collision
		for (int i = m_nNumGroundCollisions; i < m_collision.Length; ++i)
		{
			m_collision[i].SetActive(false);
		}

		// Deactive all splitters
		for (int i = 0; i < m_splitters.Length; ++i)
		{
			m_splitters[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Readies a placed tile: counts it as active in its tile set and computes the origin used for
	/// prop and cell lookups. Needs m_collider from AddedToScene.
	/// </summary>
	public void Prepare()
	{
		m_bApproached = false;

		m_bActive = true;

		if (m_tileSet != null)
		{
			m_tileSet.IncActiveTiles();
		}

		// The origin is the collider's min corner in X/Z: with position (100,0,50), centre (0,2,0)
		// and size (40,4,60) it becomes (80,2,20).
		m_tileOrigin = transform.position + m_collider.center - m_collider.size * 0.5f;
		m_tileOrigin.y = m_collider.center.y;
		m_tileOrigin2d = new Vector2(m_tileOrigin.x, m_tileOrigin.z);

		// Activate all ground collision, first ground collision is considered the contract ground so left
		// active all the time
		for (int i = 0; i < m_nNumGroundCollisions; ++i)
		{
			m_collision[i].SetActive(true);
		}
	}

	/// <summary>
	/// Enables splitters one per frame, then the non-ground collision objects twenty per frame,
	/// yielding before indices 0, 20, 40 and so on; 45 such objects take three yields. Leaving the
	/// approach stops either loop.
	/// </summary>
	private IEnumerator ActivateCoroutine()
	{
		for (int i = 0; i < m_splitters.Length && m_bApproached; ++i)
		{
			m_splitters[i].gameObject.SetActive(true);
			yield return null;
		}

		int nIndex = m_nNumGroundCollisions;
		int nCount = (m_collision.Length - m_nNumGroundCollisions);
		for (int i = 0; i < nCount; ++i)
		{
			if ((i % 20) == 0)
			{
				yield return null;
				if (!m_bApproached)
				{
					break;
				}
			}

			m_collision[nIndex].SetActive(true);
			++nIndex;
		}
	}

	/// <summary>
	/// Returns the tile to its unused state. It clears its neighbour slots, forgets which props
	/// were broken so a reused tile shows them again, and resets traffic and anchors. It then
	/// balances the IncActiveTiles from Prepare and deactivates the GameObject, which also stops
	/// the cell coroutines.
	/// </summary>
	public void Deactivate()
	{
		for (int i = 0; i < k_nMaxAnchors; ++i)
		{
			m_attachedTiles[i] = null;
		}

		for (int i = 0; i < m_dynamicProps.Length; ++i)
		{
			m_dynamicProps[i].Unbreak();
		}

		m_bTraffic = true;
		m_bActive = false;
		m_entryAnchor = EAnchorType.k_eNone;
		m_exitAnchor = EAnchorType.k_eNone;

		if (m_tileSet != null)
		{
			m_tileSet.DecActiveTiles();
		}

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Links tile to our exit anchor through its opposite anchor. With bPosition, the other tile is
	/// moved so that its position plus its entry anchor's local offset lands on our exit anchor's
	/// world position.
	/// </summary>
	public void Attach(TrackTile tile, EAnchorType exit, bool bPosition = true)
	{
		EAnchorType entry = OppositeAnchor(exit);

		Transform aExit = GetAnchorTransform(exit);
		Transform aEntry = tile.GetAnchorTransform(entry);

		if (bPosition)
		{
			tile.transform.position = aExit.position - aEntry.localPosition;
		}

		m_attachedTiles[(int)exit] = tile;
		tile.m_attachedTiles[(int)entry] = this;
	}

	/// <summary>
	/// Clears every link on both sides; the neighbour's slot is the opposite index, mirroring
	/// Attach.
	/// </summary>
	public void Detach()
	{
		for (int i = 0; i < k_nMaxAnchors; ++i)
		{
			TrackTile attachedTile = m_attachedTiles[i];
			if (attachedTile != null)
			{
				m_attachedTiles[i] = null;

				int nOtherAnchorIndex = OppositeAnchorIndex(i);
				attachedTile.m_attachedTiles[nOtherAnchorIndex] = null;
			}
		}
	}

	void OnExit()
	{
	}

	/// <summary>
	/// Shares road junctions across the anchor joining us to otherTile. Equal exit counts pair
	/// lanes one to one; otherwise each exit section on the narrower side is mapped onto the wider
	/// side's junction named by its ExitID. Junctions are written into both tiles' arrays so either
	/// tile's lookups find them.
	/// </summary>
	public void ConnectRoads(TrackTile otherTile, EAnchorType anchor)
	{
		int nAnchor = (int)anchor;
		int nOtherAnchor = OppositeAnchorIndex(nAnchor);

		int nExitOffset = (int)m_nExitJunctionOffsets[nAnchor];
		int nNumExits = (int)(m_nExitJunctionOffsets[nAnchor + 1] - nExitOffset);

		int nOtherExitOffset = (int)otherTile.m_nExitJunctionOffsets[nOtherAnchor];
		int nOtherNumExits = (int)(otherTile.m_nExitJunctionOffsets[nOtherAnchor + 1] - nOtherExitOffset);

		if (nNumExits == nOtherNumExits)
		{
			for (int i = 0; i < nNumExits; ++i)
			{
				// Fetch or create the shared junction
				RoadAIJunction junction = (i < nNumExits) ? m_roadJunctions[nExitOffset + i] : null;
				// An empty slot means this side has no junction here: reuse the neighbour's
				// junction if it has one, else build a dynamic junction.
				if (junction == null)
				{
					junction = otherTile.m_roadJunctions[nOtherExitOffset + i];
					if (junction != null)
					{
						// Existing junction from out other tile
						RoadAISection section = m_roadSections[m_nExitSectionOffsets[nAnchor] + i];
						junction.LinkExit(section);

						junction.ConnectedTile = this;
						junction.ConnectedTileIndex = nExitOffset + i;

						// Reference in our entry points
						m_roadJunctions[nExitOffset + i] = junction;
					}
					else
					{
						// No junction could be found so create one
						GameObject obj = new GameObject("ExitJunction");
						// The new junction sits at our anchor's local position under this tile. It
						// is marked dynamic so DisconnectRoads destroys it, and it has no traffic
						// lights.
						obj.transform.parent = transform;
						obj.transform.localPosition = m_anchors[nAnchor].transform.localPosition;

						junction = obj.AddComponent<RoadAIJunction>();
						junction.IsDynamic = true;
						junction.m_exitType = anchor;
						junction.m_nIndex = nExitOffset + i;

						junction.Tile = this;

						junction.ConnectedTile = otherTile;
						junction.ConnectedTileIndex = nOtherExitOffset + i;

						junction.m_bHasTrafficLights = false;

						// Link the two roads together
						int nExitSectionOffset = m_nExitSectionOffsets[nAnchor];
						int nOtherExitSectionOffset = otherTile.m_nExitSectionOffsets[nOtherAnchor];

						RoadAISection section = m_roadSections[nExitSectionOffset + i];
						RoadAISection otherSection = otherTile.m_roadSections[nOtherExitSectionOffset + i];

						junction.m_linkedRoadSections = new RoadAISection[] { section, otherSection };
						junction.m_bLinkedRoadEnds = new bool[] { section.LinkExit(junction), otherSection.LinkExit(junction) };

						// Stored in both tiles' slots so each sees the same shared junction.
						m_roadJunctions[nExitOffset + i] = junction;
						otherTile.m_roadJunctions[nOtherExitOffset + i] = junction;
					}
				}
				else
				{
					// There is already a junction, so hook up our branch to this one
					RoadAISection section = otherTile.m_roadSections[otherTile.m_nExitSectionOffsets[nOtherAnchor] + i];
					// Our junction already exists, so the neighbour's section joins it and the
					// neighbour's slot is pointed at it.
					junction.LinkExit(section);

					junction.ConnectedTile = otherTile;
					junction.ConnectedTileIndex = nOtherExitOffset + i;

					otherTile.m_roadJunctions[nOtherExitOffset + i] = junction;
				}
			}
		}
		else if (nNumExits < nOtherNumExits)
		{
			// Our exit sections are taken in order, each matching the other tile's junction whose
			// 0-based index is its ExitID minus one, so they must be sorted by ascending ExitID.
			// For example, one section with ExitID 2 against three other exits links at i = 1.
			int nExitSectionOffset = m_nExitSectionOffsets[nAnchor];
			int nExitJunctionOffset = m_nExitJunctionOffsets[nAnchor];

			int nOtherExitJunctionOffset = otherTile.m_nExitJunctionOffsets[nOtherAnchor];

			// Link us with the others
			for (int i = 0; i < nOtherNumExits; ++i)
			{
				RoadAIJunction otherJunction = otherTile.m_roadJunctions[nOtherExitJunctionOffset + i];
				RoadAISection section = m_roadSections[nExitSectionOffset];

				if ((section.ExitID - 1) == i)
				{
					// It fits
					otherJunction.LinkExit(section);
					otherJunction.ConnectedTile = this;
					otherJunction.ConnectedTileIndex = nExitJunctionOffset;

					m_roadJunctions[nExitJunctionOffset] = otherJunction;

					++nExitSectionOffset;
					++nExitJunctionOffset;

					// Stops once every one of our exits has been matched.
					if (--nNumExits == 0)
					{
						break;
					}
				}
			}
		}
		else
		{
			// Mirror of the previous branch with roles swapped: the neighbour's sections are
			// matched against our junctions, and our junction is written into its slot.
			int nOtherExitSectionOffset = otherTile.m_nExitSectionOffsets[nOtherAnchor];
			int nOtherExitJunctionOffset = otherTile.m_nExitJunctionOffsets[nOtherAnchor];

			int nExitJunctionOffset = m_nExitJunctionOffsets[nAnchor];

			// Link us with the others
			for (int i = 0; i < nNumExits; ++i)
			{
				RoadAIJunction junction = m_roadJunctions[nExitJunctionOffset + i];
				RoadAISection otherSection = otherTile.m_roadSections[nOtherExitSectionOffset];

				if ((otherSection.ExitID - 1) == i)
				{
					// It fits
					junction.LinkExit(otherSection);
					junction.ConnectedTile = otherTile;
					junction.ConnectedTileIndex = nOtherExitJunctionOffset;

					otherTile.m_roadJunctions[nOtherExitJunctionOffset] = junction;

					++nOtherExitSectionOffset;
					++nOtherExitJunctionOffset;

					if (--nOtherNumExits == 0)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes ConnectRoads for every attached neighbour that has roads, using the same three
	/// exit-count cases; the neighbour links themselves are left for Detach.
	/// </summary>
	public void DisconnectRoads()
	{
		for (int nAnchor = 0; nAnchor < k_nMaxAnchors; ++nAnchor)
		{
			// Forward link
			int nOtherAnchor = OppositeAnchorIndex(nAnchor);
			TrackTile otherTile = m_attachedTiles[nAnchor];

			if (otherTile != null && otherTile.HasRoads)
			{
				int nExitOffset = (int)m_nExitJunctionOffsets[nAnchor];
				int nNumExits = (int)(m_nExitJunctionOffsets[nAnchor + 1] - nExitOffset);

				int nOtherExitOffset = (int)otherTile.m_nExitJunctionOffsets[nOtherAnchor];
				int nOtherNumExits = (int)(otherTile.m_nExitJunctionOffsets[nOtherAnchor + 1] - nOtherExitOffset);

				if (nNumExits == nOtherNumExits)
				{
					for (int i = 0; i < nNumExits; ++i)
					{
						// Fetch or create the shared junction
						RoadAIJunction junction = m_roadJunctions[nExitOffset + i];

						// Dynamic junctions exist only for this link, so both slots are cleared
						// and the object is destroyed.
						if (junction.IsDynamic)
						{
							m_roadJunctions[nExitOffset + i] = null;
							otherTile.m_roadJunctions[nOtherExitOffset + i] = null;

							junction.UnlinkRoads();
							GameObject.Destroy(junction.gameObject);
						}
						else
						{
							junction.UnlinkExit();
							// A static junction belongs to one tile. If it is the neighbour's, our
							// borrowed reference and its connection info are cleared; if it is
							// ours, the neighbour's reference is cleared.
							if (junction.Tile != this)
							{
								junction.ConnectedTile = null;
								junction.ConnectedTileIndex = -1;

								m_roadJunctions[nExitOffset + i] = null;
							}
							else
							{
								otherTile.m_roadJunctions[nOtherExitOffset + i] = null;
							}
						}
					}
				}
				else if (nNumExits < nOtherNumExits)
				{
					// Link us with the others
					for (int i = 0; i < nNumExits; ++i)
					{
						// In the unequal cases the narrower side's slots hold the wider side's
						// junctions; these are unlinked and dropped from that side.
						RoadAIJunction junction = m_roadJunctions[nExitOffset + i];

						junction.UnlinkExit();
						junction.ConnectedTile = null;
						junction.ConnectedTileIndex = -1;

						m_roadJunctions[nExitOffset + i] = null;
					}
				}
				else
				{
					// Link us with the others
					for (int i = 0; i < nOtherNumExits; ++i)
					{
						RoadAIJunction junction = otherTile.m_roadJunctions[nOtherExitOffset + i];

						junction.UnlinkExit();
						junction.ConnectedTile = null;
						junction.ConnectedTileIndex = -1;

						otherTile.m_roadJunctions[nOtherExitOffset + i] = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// fSqrDist is both the search limit on entry and the best squared distance on return, so calls
	/// over several tiles can share it. Because the test is &lt;=, a later equal match wins, and
	/// null is returned if nothing is within the limit.
	/// </summary>
	public RoadAIJunction GetClosestJunction(Vector3 pos, ref float fSqrDist)
	{
		RoadAIJunction junction = null;

		foreach (RoadAIJunction roadJunction in m_roadJunctions)
		{
			if (roadJunction != null)
			{
				Vector3 relPos = roadJunction.transform.position - pos;
				float dist = relPos.sqrMagnitude;
				if (dist <= fSqrDist)
				{
					junction = roadJunction;
					fSqrDist = dist;
				}
			}
		}

		return junction;
	}

	public RoadAISection GetClosestSection(Vector3 pos, ref float fSqrDist)
	{
		RoadAISection section = null;

		foreach (RoadAISection roadSection in m_roadSections)
		{
			if (roadSection != null)
			{
				// Measures to the section collider's bounds, so a point inside them has distance
				// 0.
				Vector3 closestPoint = roadSection.collider.ClosestPointOnBounds(pos);
				Vector3 relPos = pos - closestPoint;
				float dist = relPos.sqrMagnitude;
				if (dist <= fSqrDist)
				{
					section = roadSection;
					fSqrDist = dist;
				}
			}
		}

		return section;
	}

	/// <summary>
	/// Chooses which anchor to leave by: the one attached to the target junction's tile, else the
	/// current exit anchor, else any attached neighbour. It then returns this tile's exit junction
	/// on that anchor with the smallest route distance from currJunction; currJunction itself is
	/// returned when no anchor or junction qualifies.
	/// </summary>
	public RoadAIJunction FindRoutingTarget(RoadAIJunction currJunction, RoadAIJunction targetJunction)
	{
		int nCurrExit = -1;
		for (int i = 0; i < 4; ++i)
		{
			if (m_attachedTiles[i] == targetJunction.Tile)
			{
				nCurrExit = i;
				break;
			}
		}

		// No tile is attached with a direct connection, try the exit point
		if (nCurrExit == -1)
		{
			nCurrExit = (int)m_exitAnchor;
			if (m_exitAnchor == EAnchorType.k_eNone)
			{
				TileRandomiser.Get.DumpTileState();
			}

			// With no exit anchor the first test short-circuits, so slot -1 is never read.
			if (m_exitAnchor == EAnchorType.k_eNone || m_attachedTiles[nCurrExit] == null)
			{
				// Go with the first as any of them is good;
				for (int i = 0; i < 4; ++i)
				{
					if (m_attachedTiles[i] != null)
					{
						nCurrExit = i;
						break;
					}
				}
			}
		}

		if (nCurrExit == -1)
		{
			return currJunction;
		}

		// Find the shortest path and go for it
		int nClosest = -1;
		float fClosestDist = float.PositiveInfinity;
		// m_fJunctionRouteDistances is indexed by this tile's junction index, so the scan covers
		// only the chosen anchor's exit range.
		for (int i = (int)m_nExitJunctionOffsets[nCurrExit]; i < (int)m_nExitJunctionOffsets[nCurrExit + 1]; ++i)
		{
			float fDist = currJunction.m_fJunctionRouteDistances[i];
			if (fDist < fClosestDist)
			{
				nClosest = i;
				fClosestDist = fDist;
			}
		}

		if (nClosest == -1)
		{
			return currJunction;
		}

		return m_roadJunctions[nClosest];
	}

	/// <summary>
	/// Roadblocks without a no-traffic trigger are skipped; the first trigger whose bounds hold pos
	/// answers true.
	/// </summary>
	public bool InNoTrafficZone(Vector3 pos)
	{
		foreach (RoadblockPoint roadblockPoint in m_roadblockPoints)
		{
			GameObject noTrafficTrigger = roadblockPoint.m_noTrafficTrigger;
			if (noTrafficTrigger != null)
			{
				if (noTrafficTrigger.collider.bounds.Contains(pos))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Row-major cell index from tile-local X/Z, clamped to the grid. With 4x3 cells of 10 units,
	/// (25,0,12) gives nX 2, nZ 1 and index 6; small negatives truncate toward zero, and larger
	/// ones clamp to 0.
	/// </summary>
	private int ComputeCellIndexLocal(Vector3 pos)
	{
		// After PointToLocal pos is now local
		int nX = Clamp((int)(pos.x / m_fCellXSize), 0, m_nXCells - 1);
		int nZ = Clamp((int)(pos.z / m_fCellZSize), 0, m_nZCells - 1);

		return nZ * m_nXCells + nX;
	}

	private void PointToLocal(ref Vector3 pos)
	{
		pos -= m_tileOrigin;
	}

	/// <summary>
	/// Converts a world position to a cell index using the origin from Prepare; pos is a struct
	/// copy, so the caller's vector is unchanged.
	/// </summary>
	private int ComputeCellIndexWorld(Vector3 pos)
	{
		PointToLocal(ref pos);

		return ComputeCellIndexLocal(pos);
	}

	public void AddTraffic(TrafficAI ai)
	{
		m_traffic.AddLast(ai);
	}

	public void RemoveTraffic(TrafficAI ai)
	{
		m_traffic.Remove(ai);
	}

	/// <summary>
	/// Cancels any pending deactivation of the cell before queueing it. The same cell may be queued
	/// twice, which ActivateCell absorbs through the leaf's activated flag.
	/// </summary>
	public void OnCellEnter(int nCellIndex)
	{
		m_deactivationQueue.Remove(nCellIndex);
		m_activationQueue.AddLast(nCellIndex);
	}

	public void OnCellExit(int nCellIndex)
	{
		m_activationQueue.Remove(nCellIndex);
		m_deactivationQueue.AddLast(nCellIndex);
	}

	/// <summary>
	/// Creates each pooled prop in the leaf's object range that is neither live nor marked broken.
	/// It restores the saved transform, hooks up damage and clusters, and puts the rigidbody to
	/// sleep; a leaf already activated is skipped.
	/// </summary>
	private void ActivateCell(int nCellIndex)
	{
		int nPlayerVehicleStrength = GameManager.Get.GetVehicleStrength(GameManager.Get.CurrentVehicle);

		if (m_propTree != null && m_propTree.Leaves != null && !m_propTree.Leaves[nCellIndex].m_activated)
		{
			int nObjectsBegin = m_propTree.Leaves[nCellIndex].m_objectsBegin;
			int nObjectsCount = m_propTree.Leaves[nCellIndex].m_objectsCount;

			for (int i = 0; i < nObjectsCount; ++i)
			{
				// Leaf objects occupy a contiguous range of m_props and m_dynamicProps starting at
				// m_objectsBegin.
				if (m_props[nObjectsBegin] == null && !m_dynamicProps[nObjectsBegin].Broken)
				{
					int nPropPrefabIndex = m_dynamicProps[nObjectsBegin].m_nPrefabIndex;
					GameObject prop = m_tileSet.AllocProp(nPropPrefabIndex);

					prop.transform.parent = m_propRoot.transform;
					prop.SetActive(true);

					GameObjectRestoreBehaviour restore = prop.GetComponent<GameObjectRestoreBehaviour>();
					if (restore != null)
					{
						restore.RestorePosition = m_dynamicProps[nObjectsBegin].m_position;

						// Props whose prefab the tile set has swapped get a random yaw instead of
						// the saved rotation.
						if (!m_tileSet.IsPropSwapped(nPropPrefabIndex))
						{
							restore.RestoreRotation = m_dynamicProps[nObjectsBegin].m_orientation;
						}
						else
						{
							// Random rotation
							restore.RestoreRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.up);
						}

						GameObjectRestoreBehaviour.RestoreObjectState(prop);
					}

					PropDamageController damage = prop.GetComponent<PropDamageController>();
					if (damage != null)
					{
						// Associate altered prefab with cluster
						damage.m_nPropClusterIndex = m_dynamicProps[nObjectsBegin].m_nClusterIndex;
						damage.AdjustForPlayer(nPlayerVehicleStrength);

						// If we have a cluster, hook it up to the cluster
						if (damage.m_nPropClusterIndex != -1)
						{
							// Cluster index -1 means no cluster.
							PropCluster cluster = m_propClusters[damage.m_nPropClusterIndex];
							cluster.AttachProp(damage, nObjectsBegin);
						}
						else
						{
							damage.PropClusterParent = null;
						}
					}

					// Sleep keeps the restored body still until something wakes it.
					if (prop.rigidbody != null)
					{
						prop.rigidbody.Sleep();
					}

					m_props[nObjectsBegin] = prop;
				}

				++nObjectsBegin;
			}

			// Wires and clusters are refreshed after the flag is set because they hold references
			// into m_props.
			m_propTree.Leaves[nCellIndex].m_activated = true;

			OnCellActivationChange();
		}
	}

	/// <summary>
	/// Returns untouched props to the pool, since the saved data can rebuild them. Moved or broken
	/// props stay live so their changed state isn't lost; broken ones are also flagged so
	/// ActivateCell won't create them again until Deactivate clears the flag.
	/// </summary>
	private void DeactivateCell(int nCellIndex)
	{
		if (m_propTree != null && m_propTree.Leaves != null && m_propTree.Leaves[nCellIndex].m_activated)
		{
			int nObjectsBegin = m_propTree.Leaves[nCellIndex].m_objectsBegin;
			int nObjectsCount = m_propTree.Leaves[nCellIndex].m_objectsCount;

			for (int i = 0; i < nObjectsCount; ++i)
			{
				if (m_props[nObjectsBegin] != null)
				{
					bool bSave = true;

					// Check to see if the object has moved, following has happened
					int nPropPrefabIndex = m_dynamicProps[nObjectsBegin].m_nPrefabIndex;
					// Props without a damage controller are kept only when a vehicle damage
					// controller reports them moved; with neither controller they are always
					// freed.
					PropDamageController damage = m_props[nObjectsBegin].GetComponent<PropDamageController>();
					if (damage != null)
					{
						if (damage.Broken)
						{
							// Mark so we know to use the broken prefab should it come back
							m_dynamicProps[nObjectsBegin].Break();
							bSave = false;
						}
						else
						{
							bSave = !damage.Moved;
						}
					}
					else
					{
						VehicleDamageController vehicleDamage = m_props[nObjectsBegin].GetComponent<VehicleDamageController>();
						if (vehicleDamage != null)
						{
							bSave = !vehicleDamage.Moved;
						}
					}

					if (bSave)
					{
						if (damage != null)
						{
							damage.DetachFromCluster();
						}

						// Return it since it is untouched and can be recreated from the saved state
						m_tileSet.FreeProp(m_props[nObjectsBegin], nPropPrefabIndex);
						m_props[nObjectsBegin] = null;
					}
				}

				++nObjectsBegin;
			}

			m_propTree.Leaves[nCellIndex].m_activated = false;

			OnCellActivationChange();
		}
	}

	// As items are activated and deactivated make sure we update the lookup to stop collapsing
	private void OnCellActivationChange()
	{
		// Fix wires
		foreach (TelegraphWire wire in m_telegraphWires)
		{
			// Each wire has two end slots; an index of -1 leaves that end untouched.
			for (int i = 0; i < 2; ++i)
			{
				if (wire.m_connectedPropIndices[i] != -1)
				{
					GameObject prop = m_props[wire.m_connectedPropIndices[i]];
					wire.m_connectedProps[i] = (prop != null) ? prop.GetComponent<PropDamageController>() : null;
				}
			}
		}

		// Fix clusters
		foreach (PropCluster cluster in m_propClusters)
		{
			// Only group clusters hold a prop array to refresh; entries become null for props not
			// currently live.
			if (cluster.IsGroup)
			{
				for (int i = 0; i < cluster.m_props.Length; ++i)
				{
					GameObject prop = m_props[cluster.m_propIndices[i]];
					cluster.m_props[i] = (prop != null) ? prop.GetComponent<PropDamageController>() : null;
				}
			}
		}
	}

	/// <summary>
	/// Tears the tile down over several frames. Clusters and wires are destroyed with a yield after
	/// indices 0, 16, 32 and so on, then every cutscene, then one child object per frame.
	/// </summary>
	public IEnumerator DestroyCoroutine()
	{
		for (int i = 0; i < m_propClusters.Length; ++i)
		{
			Destroy(m_propClusters[i]);
			if ((i & 15) == 0)
			{
				yield return null;
			}
		}

		for (int i = 0; i < m_telegraphWires.Length; ++i)
		{
			Destroy(m_telegraphWires[i]);
			if ((i & 15) == 0)
			{
				yield return null;
			}
		}

		// Destroy the intro cutscenes, we no longer need them. This is primarily to get rid of the prefab
		// references that are held by the component
		for (int i = 0; i < m_introCutscenes.Length; ++i)
		{
			Destroy(m_introCutscenes[i]);
		}

		yield return null;

		// To anyone this may concern, this may seem vaugely wrong since we're removing all children and parenting
		// into our root, but this is a clone from the prefab so it's safe to do so
		while (transform.childCount != 0)
		{
			// Destroy is deferred to the end of the frame, so the yield is what lets childCount
			// drop; without it GetChild(0) would keep returning the same child.
			Transform child = transform.GetChild(0);
			Destroy(child.gameObject);

			yield return null;
		}
	}

	/// <summary>
	/// Parents a splitter under this tile's splitter slot nIndex with a zeroed local transform and
	/// shows it.
	/// </summary>
	public void MergePartial(TileSplitter splitter, int nIndex)
	{
		TileSplitter partial = m_splitters[nIndex];

		splitter.transform.parent = partial.transform;
		splitter.transform.localPosition = Vector3.zero;
		splitter.transform.localRotation = Quaternion.identity;
		splitter.gameObject.SetActive(true);
	}

	/// <summary>
	/// Drains the activation queue at most one cell per frame, idling a frame at a time while the
	/// queue is empty.
	/// </summary>
	private IEnumerator CellActivationCoroutine()
	{
		while (true)
		{
			while (m_activationQueue.Count == 0)
			{
				yield return null;
			}

			LinkedListNode<int> item = m_activationQueue.First;
			int nCellIndex = item.Value;
			m_activationQueue.RemoveFirst();

			ActivateCell(nCellIndex);

			yield return null;
		}
	}

	/// <summary>
	/// Same pacing for deactivation; the two coroutines run independently.
	/// </summary>
	private IEnumerator CellDeactivationCoroutine()
	{
		while (true)
		{
			while (m_deactivationQueue.Count == 0)
			{
				yield return null;
			}

			LinkedListNode<int> item = m_deactivationQueue.First;
			int nCellIndex = item.Value;
			m_deactivationQueue.RemoveFirst();

			DeactivateCell(nCellIndex);

			yield return null;
		}
	}

	/// <summary>
	/// Fills each blocker slot of the anchor from the randomiser's pool at the gizmo's stored local
	/// position and rotation. The position and rotation arrays must be at least as long as
	/// m_blockers.
	/// </summary>
	public void ActivateBlockers(EAnchorType exit)
	{
		AnchorGizmo anchor = m_anchors[(int)exit];
		TileRandomiser randomiser = TileRandomiser.Get;

		for (int i = 0; i < anchor.m_blockers.Length; ++i)
		{
			GameObject blocker = randomiser.AllocBlocker();
			blocker.transform.parent = anchor.transform;
			blocker.transform.localPosition = anchor.m_blockerPositions[i];
			blocker.transform.localRotation = anchor.m_blockerRotations[i];
			blocker.SetActive(true);

			anchor.m_blockers[i] = blocker;
		}

		anchor.HasBlockers = true;
	}

	/// <summary>
	/// Returns each blocker in the anchor's slots to the randomiser's pool and clears the flag read
	/// by HasBlockers.
	/// </summary>
	public void DeactivateBlockers(EAnchorType exit)
	{
		AnchorGizmo anchor = m_anchors[(int)exit];
		TileRandomiser randomiser = TileRandomiser.Get;

		for (int i = 0; i < anchor.m_blockers.Length; ++i)
		{
			randomiser.FreeBlocker(anchor.m_blockers[i]);
		}

		anchor.HasBlockers = false;
	}
}
