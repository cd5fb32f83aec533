/*
 * Runs a timed race to a finish marker on a premade track, either recording the player or
 * replaying an earlier recording as a ghost. Start loads the record kept by GameManager, and
 * SetRecord picks the role: an empty record means the player's run is sampled into it, and a
 * non-empty one means it is replayed. TileRandomiser's TrackStarted event calls StartRace. Update
 * then samples or replays each frame, moves the finish marker along the track and ends the race.
 * FinishRace either stores the run and reloads the level, or returns to the front end.
 */
using UnityEngine;

[RequireComponent(typeof(IngameHUD))]
public class AsyncRaceMode : MonoBehaviour
{
	private enum Event
	{
		k_ePosition,
		k_eRotation,
		k_eRating
	}

	private enum Mode
	{
		k_eRace,
		k_eSmashathon
	}

	private enum State
	{
		k_ePreparing,
		k_eWaiting,
		k_eRacing,
		k_eFinished,
		k_eRestarting
	}

	/// <summary>
	/// The squared distance to the finish marker that counts as arriving, which is a radius of 5
	/// units.
	/// </summary>
	private const float k_fFinishDistSqr = 25f;

	public const float k_fRecordingRate = 30f;

	/// <summary>
	/// The time between samples: one over k_fRecordingRate, so 30 recorded frames per second.
	/// </summary>
	private const float k_fSamplePeriod = 0.033333335f;

	public GameObject m_finishPrefab;

	private GameRecord m_record;

	private PremadeTrack m_track;

	private int m_nCurrTrackTile;

	private int m_nTargetTrackTile;

	private int m_nCurrRecordFrame;

	private GameObject m_ghost;

	private GameObject m_player;

	private GameObject m_target;

	private Renderer[] m_targetRenderers;

	private bool m_bTargetEnabled;

	private bool m_bPlayer1;

	private Mode m_eMode;

	private State m_eState;

	private float m_fStartTime;

	private float m_fRaceTime;

	private float m_fRaceDuration;

	private float m_fFrameTime;

	private int m_nTargetRating;

	private int m_nP1Rating;

	private IngameHUD m_hud;

	private void Awake()
	{
		EscapeMode component = GetComponent<EscapeMode>();
		// The assignment turns this component off outside async race levels. In an async race it
		// stays on and takes over from EscapeMode, which is turned off.
		if (base.enabled = (ZalnoviaSingleton<GameManager>.Get.CurrentLevelType == GameManager.ELevelType.k_eAsyncRace))
		{
			component.enabled = false;
		}
		m_eMode = Mode.k_eSmashathon;
	}

	/// <summary>
	/// An empty record puts the player in recording mode with the record's time limit. A record
	/// that has frames is replayed: the race lasts as long as the recording, and the rating in its
	/// last frame becomes the bar target drawn in OnGUI.
	/// </summary>
	public void SetRecord(GameRecord record)
	{
		m_record = record;
		if (m_record.NumFrames != 0)
		{
			m_track = m_record.Track;
			m_fRaceDuration = m_record.Duration;
			m_bPlayer1 = false;
			int nLastFrame = m_record.NumFrames - 1;
			int nEvent = m_record.FindFrameEvent(nLastFrame, 2);
			if (nEvent != -1)
			{
				m_nTargetRating = (int)m_record.Events[nEvent].m_data;
			}
			m_nCurrRecordFrame = 0;
			GameObject original = Resources.Load("PlayerVenomGTCutscene") as GameObject;
			m_ghost = (UnityEngine.Object.Instantiate(original) as GameObject);
			// Only the ghost's transform is driven during playback, so its physics body and
			// collider are removed to stop it colliding with anything.
			UnityEngine.Object.Destroy(m_ghost.rigidbody);
			UnityEngine.Object.Destroy(m_ghost.collider);
		}
		else
		{
			m_track = m_record.Track;
			m_bPlayer1 = true;
			m_fRaceDuration = m_record.TimeLimit;
		}
		// The countdown starts full and Update counts it down to zero. Tile 0 is current and tile
		// 1 is next.
		m_fRaceTime = m_fRaceDuration;
		m_nCurrTrackTile = 0;
		m_nTargetTrackTile = 1;
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(m_target);
	}

	/// <summary>
	/// The finish marker must exist before SetRecord and EnableTarget run. The record always comes
	/// from GameManager, which is how a run stored by FinishRace reaches the next load of the
	/// level.
	/// </summary>
	private void Start()
	{
		m_player = LevelManager.GetPlayer1();
		m_target = (UnityEngine.Object.Instantiate(m_finishPrefab) as GameObject);
		m_targetRenderers = m_target.GetComponentsInChildren<Renderer>();
		SetRecord(ZalnoviaSingleton<GameManager>.Get.GameRecord);
		// The marker stays hidden and inert until UpdateTargetPosition reaches the second-to-last
		// tile.
		EnableTarget(false);
		m_eState = State.k_ePreparing;
		m_hud = base.GetComponent<IngameHUD>();
		TileRandomiser tileRandomiser = TileRandomiser.Get;
		tileRandomiser.Mode = TileRandomiser.EMode.k_ePremade;
		tileRandomiser.Track = m_track;
		tileRandomiser.EnableTransitions = false;
		tileRandomiser.TileApproached += TileApproached;
		tileRandomiser.TrackStarted += TrackStarted;
		AttackAIManager.Get.SpawnAttackers = false;
	}

	private void TileApproached(object sender, TileRandomiser.TileEventArgs e)
	{
		for (int i = 0; i < m_track.m_tiles.Length; i++)
		{
			if (m_track.m_tiles[i].m_tile == e.Tile.Index)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Switches the marker's collider and every child renderer together. m_bTargetEnabled mirrors
	/// that state so finish checks ignore a hidden marker.
	/// </summary>
	private void EnableTarget(bool bEnable)
	{
		m_target.collider.enabled = bEnable;
		for (int i = 0; i < m_targetRenderers.Length; i++)
		{
			m_targetRenderers[i].enabled = bEnable;
		}
		m_bTargetEnabled = bEnable;
	}

	private void TrackStarted(object sender, TileRandomiser.TileEventArgs e)
	{
		StartRace();
	}

	/// <summary>
	/// The state becomes Waiting rather than Racing, so the start time is taken on the first Update
	/// in which the level is playing and unpaused.
	/// </summary>
	public void StartRace()
	{
		m_eState = State.k_eWaiting;
		m_hud.EnableTimer(true);
		UpdateTargetPosition();
		LevelManager.SetTarget(m_target);
		m_fFrameTime = 0f;
	}

	/// <summary>
	/// A successful recording run is saved to GameManager and the level reloads, so it is replayed
	/// next time. A successful replay run clears the record and loads the front end in escape mode.
	/// A failed run of either kind just reloads.
	/// </summary>
	private void FinishRace(bool bSuccess)
	{
		m_eState = State.k_eFinished;
		if (bSuccess && m_bPlayer1)
		{
			ZalnoviaSingleton<GameManager>.Get.GameRecord = m_record;
			Restart();
		}
		else if (bSuccess)
		{
			ZalnoviaSingleton<GameManager>.Get.GameRecord = null;
			ZalnoviaSingleton<GameManager>.Get.CurrentLevelType = GameManager.ELevelType.k_eEscape;
			ZalnoviaSingleton<GameManager>.Get.LoadLevel("FrontEnd");
		}
		else
		{
			Restart();
		}
	}

	private void Update()
	{
		if (Time.timeScale == 0f || LevelManager.State != LevelManager.ELevelState.k_ePlaying)
		{
			return;
		}
		if (m_eState == State.k_eWaiting)
		{
			m_fStartTime = Time.time;
			m_eState = State.k_eRacing;
		}
		if (m_eState == State.k_eRacing)
		{
			Vector3 position = m_player.transform.position;
			// Arrival only counts once the marker is enabled, that is, from the second-to-last
			// tile onward.
			bool bReachedTarget = m_bTargetEnabled && ((m_target.transform.position - position).sqrMagnitude <= 25f);
			if (m_bPlayer1)
			{
				// Time builds up until a sample is due. Mathf.Repeat keeps the leftover, so 0.04 s
				// carries about 0.0067 s into the next period.
				m_fFrameTime += Time.deltaTime;
				if (m_fFrameTime >= k_fSamplePeriod)
				{
					m_record.StartFrame();
					// The event ids 0, 1 and 2 match the Event enum order: position on the ground
					// plane, yaw and TV rating.
					m_record.AddEvent(0, new GameRecord.Vec2(position.x, position.z));
					m_record.AddEvent(1, m_player.transform.rotation.eulerAngles.y);
					if (m_eMode == Mode.k_eSmashathon)
					{
						m_record.AddEvent(2, LevelManager.GetTVRating());
					}
					m_record.EndFrame(bReachedTarget);
					m_fFrameTime = Mathf.Repeat(m_fFrameTime, k_fSamplePeriod);
				}
			}
			else
			{
				float fElapsed = Time.time - m_fStartTime;
				// The loop stops at the first frame whose start time is not earlier than elapsed.
				// With frame starts 0, 0.033 and 0.067 and an elapsed time of 0.05, it stops at
				// frame 2.
				while (m_nCurrRecordFrame < m_record.NumFrames - 1 && fElapsed > m_record.Frames[m_nCurrRecordFrame].m_timeStart)
				{
					m_nCurrRecordFrame++;
				}
				int nEvent = m_record.FindFrameEvent(m_nCurrRecordFrame, 0);
				GameRecord.Vec2 recorded = (GameRecord.Vec2)m_record.Events[nEvent].m_data;
				Vector2 vGhostPosition = new Vector2(recorded.x, recorded.y);
				nEvent = m_record.FindFrameEvent(m_nCurrRecordFrame, 1);
				float fGhostYaw = (float)m_record.Events[nEvent].m_data;
				if (m_nCurrRecordFrame != 0)
				{
					nEvent = m_record.FindFrameEvent(m_nCurrRecordFrame - 1, 0);
					recorded = (GameRecord.Vec2)m_record.Events[nEvent].m_data;
					Vector2 vPrevPosition = new Vector2(recorded.x, recorded.y);
					nEvent = m_record.FindFrameEvent(m_nCurrRecordFrame - 1, 1);
					float fPrevYaw = (float)m_record.Events[nEvent].m_data;
					float timeStart = m_record.Frames[m_nCurrRecordFrame - 1].m_timeStart;
					float fFrameDuration = m_record.Frames[m_nCurrRecordFrame].m_timeStart - timeStart;
					// In that example the blend is (0.05 - 0.033) / (0.067 - 0.033), which is
					// about 0.5, so the ghost sits halfway between frames 1 and 2. Frame 0 is
					// shown without blending.
					float fBlend = Mathf.Clamp01((fElapsed - timeStart) / fFrameDuration);
					vGhostPosition = Vector2.Lerp(vPrevPosition, vGhostPosition, fBlend);
					fGhostYaw = Mathf.LerpAngle(fPrevYaw, fGhostYaw, fBlend);
				}
				// The ghost is pinned to height 0, since only x and z were recorded.
				m_ghost.transform.position = new Vector3(vGhostPosition.x, 0f, vGhostPosition.y);
				m_ghost.transform.eulerAngles = new Vector3(0f, fGhostYaw, 0f);
				nEvent = m_record.FindFrameEvent(m_nCurrRecordFrame, 2);
				m_nP1Rating = (int)m_record.Events[nEvent].m_data;
			}
			m_fRaceTime -= Time.deltaTime;
			m_hud.SetTimer(m_fRaceTime, m_fRaceDuration);
			m_nCurrTrackTile = TileRandomiser.Get.CurrentTileIndex;
			UpdateTargetPosition();
			if (bReachedTarget)
			{
				FinishRace(true);
			}
			else if (m_fRaceTime <= 0f)
			{
				FinishRace(false);
			}
		}
		if (m_eState == State.k_eRestarting)
		{
			ZalnoviaSingleton<GameManager>.Get.LoadLevel("ForestMountainMaster");
		}
	}

	private void UpdateTargetPosition()
	{
		// The marker stops moving once the race is finished or the last tile is reached. On any
		// other tile it sits at the exit anchor that the premade track gives for the current tile.
		if (m_eState == State.k_eFinished || m_nCurrTrackTile == m_track.NumTiles - 1)
		{
			return;
		}
		TrackTile currentTile = TileRandomiser.Get.CurrentTile;
		Transform anchorTransform = currentTile.GetAnchorTransform((TrackTile.EAnchorType)m_track.m_tiles[m_nCurrTrackTile].m_exit);
		m_target.transform.position = anchorTransform.position;
		// With 5 tiles the marker appears on tile 3 and stays fixed once tile 4 is reached.
		if (m_nCurrTrackTile == m_track.NumTiles - 2 && !m_bTargetEnabled)
		{
			EnableTarget(true);
		}
	}

	/// <summary>
	/// Update sees the Restarting state and performs the level load.
	/// </summary>
	private void Restart()
	{
		TileRandomiser.Get.CreatePreload();
		m_eState = State.k_eRestarting;
	}

	private void OnGUI()
	{
		Rect position = new Rect(10f, 200f, 150f, 20f);
		GUI.Label(position, m_nCurrTrackTile.ToString());
		if (!m_bPlayer1)
		{
			position.y += 20f;
			GUI.Label(position, m_nCurrRecordFrame.ToString());
			position.x = (float)Screen.width - 50f;
			position.y = 100f;
			position.width = 20f;
			position.height = 400f;
			DrawGUIBox(position, new Color(0f, 0f, 0.5f, 1f));
			// The outline is 400 px tall and spans y 100 to 500. Each bar grows up from y 500 by
			// its rating's share of the target: a rating of 50 against a target of 100 gives a 200
			// px bar starting at y 300.
			float fRatingRatio = (float)m_nP1Rating / (float)m_nTargetRating;
			float fBarHeight = fRatingRatio * 400f;
			position.y = 500f - fBarHeight;
			position.height = fBarHeight;
			DrawGUIBox(position, Color.blue);
			position.x += 25f;
			fRatingRatio = (float)LevelManager.GetTVRating() / (float)m_nTargetRating;
			fBarHeight = fRatingRatio * 400f;
			position.y = 500f - fBarHeight;
			position.height = fBarHeight;
			DrawGUIBox(position, Color.green);
		}
	}

	/// <summary>
	/// A 1×1 texture in the given colour is set as the box background for this one draw, then
	/// destroyed.
	/// </summary>
	private void DrawGUIBox(Rect rect, Color color)
	{
		Texture2D texture2D = new Texture2D(1, 1);
		texture2D.SetPixel(0, 0, color);
		texture2D.Apply();
		GUI.skin.box.normal.background = texture2D;
		GUI.Box(rect, GUIContent.none);
		UnityEngine.Object.Destroy(texture2D);
	}
}
