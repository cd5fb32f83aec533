/*
 * The smash-and-escape level mode, beside LevelManager on the level object: player 1 is sent to
 * one checkpoint after another. A checkpoint is placed m_fDestinationDistance ahead of the player
 * (within k_fMaxTurnAngle of its heading) and handed to LevelManager as the target the track grows
 * towards; reaching it while playing counts a hit on LevelManager and sets the next one. Race modes
 * switch it off, and the tutorial turns it off and on around its checkpoint step.
 */
using UnityEngine;

public class EscapeMode : MonoBehaviour
{
	const float k_fMaxTurnAngle = 60f;

	public GameObject m_checkpointPrefab;
	public float m_fDestinationDistance = 400f;	// how far from the player a new checkpoint goes
	public float m_fCheckpointRadius = 15f;		// how near (on the ground plane) counts as reaching it

	private GameObject m_checkpoint;
	private Vector3 m_vDestination;
	private bool m_bHasDestination;

	void Awake()
	{
		if (ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
		{
			enabled = false;
		}
	}

	void Start()
	{
		m_checkpoint = (m_checkpointPrefab != null) ? Instantiate(m_checkpointPrefab) as GameObject : new GameObject("EscapeCheckpoint");
		LevelManager.SetTarget(m_checkpoint);

		if (m_bHasDestination)
			SetDestination(m_vDestination);
		else
			ForceNewDestination();
	}

	void OnEnable()
	{
		if (m_checkpoint != null)
		{
			m_checkpoint.SetActive(true);
			LevelManager.SetTarget(m_checkpoint);
		}
	}

	void OnDisable()
	{
		if (m_checkpoint != null)
			m_checkpoint.SetActive(false);
	}

	void OnDestroy()
	{
		Destroy(m_checkpoint);
	}

	void Update()
	{
		if (LevelManager.State != LevelManager.ELevelState.k_ePlaying || !LevelManager.IsPlayer1Alive())
			return;

		Vector3 vToCheckpoint = m_vDestination - LevelManager.GetPlayer1Position();
		vToCheckpoint.y = 0f;

		if (vToCheckpoint.sqrMagnitude <= m_fCheckpointRadius * m_fCheckpointRadius)
		{
			LevelManager.Get.CheckpointHit();
			ForceNewDestination();
		}
	}

	/// <summary>
	/// Turns the mode on or off; while off no checkpoint shows or counts.
	/// </summary>
	public void Enable(bool bEnable)
	{
		enabled = bEnable;
	}

	/// <summary>
	/// Puts the checkpoint at vPos (at drive height) instead of a chosen one.
	/// </summary>
	public void ForceCheckpoint(Vector3 vPos)
	{
		SetDestination(vPos);
	}

	/// <summary>
	/// Picks the next checkpoint ahead of player 1.
	/// </summary>
	public void ForceNewDestination()
	{
		Transform tPlayer = LevelManager.GetPlayer1().transform;
		Vector3 vForward = tPlayer.forward;
		vForward.y = 0f;

		if (vForward.sqrMagnitude < 0.0001f)
			vForward = Vector3.forward;

		Vector3 vDir = Quaternion.Euler(0f, Random.Range(-k_fMaxTurnAngle, k_fMaxTurnAngle), 0f) * vForward.normalized;
		SetDestination(tPlayer.position + vDir * m_fDestinationDistance);
	}

	private void SetDestination(Vector3 vPos)
	{
		vPos.y = LevelManager.GetDriveHeight();
		m_vDestination = vPos;
		m_bHasDestination = true;

		if (m_checkpoint != null)
			m_checkpoint.transform.position = vPos;
	}
}
