using System;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// TileRandomiser is responsible for dynamically attaching new tiles to the pool of tiles.
/// General use of a tile randomiser is to create one on a pack, construct a merged tile-pool, 
/// and then instantiate that as many times as needed at whichever points around the track odio.
/// </summary>
public abstract class TileRandomiser : MonoBehaviour
{
    #region Events
	public class TileEventArgs : EventArgs
	{
		private TrackTile m_tile;
		private TrackTile.EAnchorType m_anchor;

		public TileEventArgs(TrackTile tile, TrackTile.EAnchorType anchor = TrackTile.EAnchorType.k_eNone)
		{
			m_tile = tile;
			m_anchor = anchor;
		}

		public TrackTile Tile
		{
			get { return m_tile; }
		}

		public TrackTile.EAnchorType Anchor
		{
			get { return m_anchor; }
		}
	}
    #endregion

    #region Public Types

    /// <summary>
    /// Types of modes the tile randomiser operates in.
    /// </summary>
    public enum EMode
	{
		k_eTargeting = 0,
		k_eTutorial = 1,
		k_eSimple = 2,
		k_eStartOnly = 3,
		k_ePremade = 4,
		k_eStraightOnly = 5,
		k_eRace = 6
	};

    #endregion

    #region Events
	public event EventHandler<TileEventArgs> TileApproached;
	public event EventHandler<TileEventArgs> TileUnapproached;
	public event EventHandler<TileEventArgs> TileEntered;
	public event EventHandler<TileEventArgs> TileExited;
	public event EventHandler<TileEventArgs> TileAttached;
	public event EventHandler<TileEventArgs> TileDetached;
	public event EventHandler<TileEventArgs> TileReady;
	public event EventHandler<TileEventArgs> TrackStarted;
    #endregion

	#region Statics

	private static TileRandomiser g_instance;

	public static TileRandomiser Get
	{
		get { return g_instance; }
	}

	public static bool Exists
	{
		get { return g_instance != null; }
	}

    #endregion

    #region Member Vars
	protected EMode m_eMode;
	protected bool m_bTransitionsEnabled;
	protected Vector3 m_targetPoint;

	protected TrackTile m_prevTile;
	protected TrackTile m_currTile;
	protected TrackTile m_nextTile;

	protected Cutscene m_introCutscene;

	protected RoadNetwork m_roadNetwork;
	protected PremadeTrack m_premadeTrack;

	protected int m_nTileIndex;

	protected int[] m_nTutorialTiles;

	protected bool m_bTutorialTilesLoop;

    #endregion

	[Conditional ("LOG")]
	private void Log(string s)
	{
        UnityEngine.Debug.LogWarning(s);
	}

    #region Properties

    /// <summary>
    /// Use to query or set the tile randomiser mode.
    /// </summary>
	public EMode Mode
	{
		get { return m_eMode; }
		set 
		{
			EMode oldMode = m_eMode;

			m_eMode = value;

			OnChangeMode(oldMode);
		}
	}

    /// <summary>
    /// Optionally decides whether the track transitions when the player needs to turn.
    /// </summary>
	public bool EnableTransitions
	{
		get { return m_bTransitionsEnabled; }
		set { m_bTransitionsEnabled = value; }
	}

    /// <summary>
    /// The point at which the player is aiming towards, only used in targeting mode.
    /// </summary>
	public Vector3 TargetPoint
	{
		get { return m_targetPoint; }
		set { m_targetPoint = value; }
	}

	public TrackTile PreviousTile
	{
		get { return m_prevTile; }
	}

	public TrackTile CurrentTile
	{
		get { return m_currTile; }
	}

	public RoadNetwork RoadNetwork
	{
		get { return m_roadNetwork; }
	}

	public bool IsInitialised
	{
		get { return m_currTile != null; }
	}

    public Cutscene IntroCutscene
    {
        get { return m_introCutscene; }
    }

	public PremadeTrack Track
	{
		get { return m_premadeTrack; }
		set { m_premadeTrack = value; }
	}

    /// <summary>
    /// Return index of the tile the player is currently attached to.
    /// </summary>
	public int CurrentTileIndex
	{
		get { return m_nTileIndex; }
	}
    #endregion

    #region Unity functions
	protected virtual void Awake()
	{
		g_instance = this;

		m_eMode = EMode.k_eTargeting;
		m_bTransitionsEnabled = true;
		m_targetPoint = new Vector3(0.0f, 0.0f, 0.0f);
		m_nTileIndex = 0;

	}

	protected virtual void OnDestroy()
	{
		g_instance = null;
	}
    #endregion

    /// <summary>
    /// Specify the tiles to be connected by a tutoral.
    /// </summary>
    /// <param name="tutorialTiles">Array of indices of the tiles.</param>
    /// <param name="bLoop">Specify true if the track should be in an infinite loop.</param>
	public void SetTutorialTiles(int[] tutorialTiles, bool bLoop = false)
	{
		m_nTutorialTiles = tutorialTiles;
		m_bTutorialTilesLoop = bLoop;
		OnChangeTutorialTiles();
	}
	
    #region Event triggers

	protected void OnTileApproached(TrackTile tile, TrackTile.EAnchorType anchor)
	{
		if(TileApproached != null)
			TileApproached(this, new TileEventArgs(tile, anchor));
	}

	protected void OnTileUnapproached(TrackTile tile, TrackTile.EAnchorType anchor)
	{
		if(TileUnapproached != null)
			TileUnapproached(this, new TileEventArgs(tile, anchor));
	}

	protected void OnTileEntered(TrackTile tile = null)
	{
		if(TileEntered != null)
			TileEntered(this, new TileEventArgs(tile));
	}

	protected void OnTileExited(TrackTile tile = null)
	{
		if(TileExited != null)
			TileExited(this, new TileEventArgs(tile));
	}

	protected void OnTileAttached(TrackTile tile, TrackTile.EAnchorType attachAnchor)
	{
		if(TileAttached != null)
			TileAttached(this, new TileEventArgs(tile, attachAnchor));
	}

	protected void OnTileDetached(TrackTile tile)
	{
		if(TileDetached != null)
			TileDetached(this, new TileEventArgs(tile));
	}

	protected void OnTileReady(TrackTile tile = null)
	{
		if(TileReady != null)
			TileReady(this, new TileEventArgs(tile));
	}

	protected void OnTrackStarted(TrackTile tile = null)
	{
		if(TrackStarted != null)
			TrackStarted(this, new TileEventArgs(tile));
	}
    #endregion

    #region Public Functions

    /// <summary>
    /// Call whenever you need a new tile attached in the track.
    /// </summary>
    public abstract void TileTriggered(TrackTile tile, bool bImmediateUpdate = false);

    /// <summary>
    /// Dumps state to log file with Debug.Log.
    /// </summary>
    public abstract void DumpTileState();

    #endregion

    #region Abstract Functions

    /// <summary>
    /// Allocate a blocker without setting it's parent.
    /// 
    /// These must not be active when they are allocated, in order to prevent problems
    /// involving multiple triggers starting up at the same time.
    /// </summary>
    /// <returns></returns>
    public abstract GameObject AllocBlocker();

    /// <summary>
    /// Free a blocker allocated with AllocBlocker.
    /// </summary>
    public abstract void FreeBlocker(GameObject obj);

    /// <summary>
    /// Create a track preloader to avoid the initial hitch when entering the zone, might
    /// want to do this when the asset is created and save with the randomiser. 
    /// 
    /// See TilePreload.
    /// </summary>
    /// <returns></returns>
    public abstract TilePreload CreatePreload();

    /// <summary>
    /// Hook which is called when the randomiser changes mode.
    /// </summary>
    /// <param name="oldMode">The previous mode</param>
    protected abstract void OnChangeMode(EMode oldMode);

    /// <summary>
    /// Hook for tutorial mode.
    /// </summary>
    protected abstract void OnChangeTutorialTiles();
    #endregion
}
