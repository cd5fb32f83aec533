/*
 * The slots around a target vehicle (the player) that attackers take turns in. Attack slots are
 * trigger areas beside the target (swipe left and right) and behind it (ram), watched by an
 * AttackSlotListener each: a slot is free, in use by an attacker, or invalid while it is off the
 * road or blocked. Approach slots are waiting points behind (rear left, centre, right) and ahead
 * (front left, right) of the target, laid out as the camera sees it. Slot indices run left to
 * right so an index comparison tells which side one slot is of another.
 */
using UnityEngine;

public class AttackSlotManager : MonoBehaviour
{
	/// <summary>
	/// The swipe values double as indices into the attack slot array, from left to right, and
	/// k_eMaxNumSwipe gives that array's length. The approach values share the numbering from zero,
	/// and k_eMaxNumApproach sizes the approach array.
	/// </summary>
	public enum ESlotType
	{
		k_eSwipeLeft = 0,
		k_eRam = 1,
		k_eSwipeRight = 2,
		k_eMaxNumSwipe = 3,

		k_eFirstApproachSlot = 0,
		k_eMaxNumApproach = 5,
	}

	public enum ESlotStatus
	{
		k_eFree,
		k_eInUse,
		k_eInvalid,
	}

	public class AttackSlot
	{
		public ESlotType Type;
		public Vector3 LocalPosition;
		public GameObject User;
		public AttackSlotListener Listener;
		/// <summary>
		/// Starts far in the past, so a slot that was never released reads as released long before
		/// any Time.time.
		/// </summary>
		public float LastReleasedTime = -1000.0f;

		public Vector3 Position
		{
			get { return Listener.transform.position; }
		}

		/// <summary>
		/// User is checked first, so a taken slot reports in use even while its listener finds it
		/// off the road or obstructed.
		/// </summary>
		public ESlotStatus Status
		{
			get
			{
				if (User != null)
				{
					return ESlotStatus.k_eInUse;
				}
				if (!Listener.OnDrivableSurface || Listener.IsObstructed)
				{
					return ESlotStatus.k_eInvalid;
				}
				return ESlotStatus.k_eFree;
			}
		}
	}

	public class ApproachSlot
	{
		public Vector3 LocalPosition;
		public Vector3 CameraRelativePosition;
		public GameObject User;
	}

	/// <summary>
	/// Approach indices 0 to 2 are rear and 3 to 4 are front; IsFrontApproachSlotIndex and the
	/// nearest-slot checks split the range here.
	/// </summary>
	const int k_nFirstFrontApproachSlot = 3;

	public float m_fAttackSlotWidth = 3.0f;
	public float m_fAttackSlotLength = 5.0f;
	public float m_fSwipeSlotCentreOffset = 0.5f;
	public float m_fRamSlotCentreOffset = 0.5f;
	public float m_fApproachSlotDistance = 10.0f;
	public float m_fApproachSlotSpacing = 6.0f;

	Transform m_transform;
	float m_fParentWidth;
	float m_fParentLength;
	AttackSlot[] m_attackSlots;
	ApproachSlot[] m_approachSlots;

	void Awake()
	{
		m_transform = transform;

		// The target's size on the ground, from its collider.
		BoxCollider box = collider as BoxCollider;
		// A box collider gives its own size scaled to the world. Any other collider gives its
		// world bounds, which grow as the target turns. Without a collider the target counts as
		// one metre each way.
		Vector3 vSize = (box != null) ? Vector3.Scale(box.size, m_transform.lossyScale) : ((collider != null) ? collider.bounds.size : Vector3.one);
		m_fParentWidth = vSize.x;
		m_fParentLength = vSize.z;

		// Each swipe slot's centre sits half the target's width, then the gap, then half a slot
		// out, so the slot begins the gap beyond the target's side. Width 2, gap 0.5 and slot
		// width 3 give 1 + 0.5 + 1.5 = 3. The ram slot is placed the same way along negative z,
		// behind the target: length 4 gives -(2 + 0.5 + 2.5) = -5.
		float fSwipeX = m_fParentWidth * 0.5f + m_fSwipeSlotCentreOffset + m_fAttackSlotWidth * 0.5f;
		float fRamZ = -(m_fParentLength * 0.5f + m_fRamSlotCentreOffset + m_fAttackSlotLength * 0.5f);
		m_attackSlots = new AttackSlot[(int)ESlotType.k_eMaxNumSwipe];
		m_attackSlots[(int)ESlotType.k_eSwipeLeft] = CreateAttackSlot(ESlotType.k_eSwipeLeft, new Vector3(-fSwipeX, 0.0f, 0.0f));
		m_attackSlots[(int)ESlotType.k_eRam] = CreateAttackSlot(ESlotType.k_eRam, new Vector3(0.0f, 0.0f, fRamZ));
		m_attackSlots[(int)ESlotType.k_eSwipeRight] = CreateAttackSlot(ESlotType.k_eSwipeRight, new Vector3(fSwipeX, 0.0f, 0.0f));

		float fApproachZ = m_fParentLength * 0.5f + m_fApproachSlotDistance;
		m_approachSlots = new ApproachSlot[(int)ESlotType.k_eMaxNumApproach];
		for (int i = 0; i < m_approachSlots.Length; ++i)
		{
			m_approachSlots[i] = new ApproachSlot();
			bool bFront = IsFrontApproachSlotIndex(i);
			// Rear slots take x = -1, 0 and 1, and the two front ones -0.5 and 0.5, times the
			// spacing. With spacing 6 that is -6, 0 and 6 behind and -3 and 3 ahead, all at half
			// the length plus the distance from the centre.
			float fX = bFront ? (i == k_nFirstFrontApproachSlot ? -0.5f : 0.5f) : (i - 1);
			m_approachSlots[i].LocalPosition = new Vector3(fX * m_fApproachSlotSpacing, 0.0f, bFront ? fApproachZ : -fApproachZ);
		}
		// Fills CameraRelativePosition at once, so the slots have world positions before the first
		// Update.
		UpdateApproachSlotPositions();
	}

	AttackSlot CreateAttackSlot(ESlotType eType, Vector3 vLocalPosition)
	{
		GameObject slotObject = new GameObject("AttackSlot" + eType);
		slotObject.layer = CollisionLayers.k_nAttackSlot;
		slotObject.transform.parent = m_transform;
		slotObject.transform.localPosition = vLocalPosition;
		slotObject.transform.localRotation = Quaternion.identity;

		BoxCollider trigger = slotObject.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		trigger.size = new Vector3(m_fAttackSlotWidth, 2.0f, m_fAttackSlotLength);
		// A kinematic rigidbody lets the trigger report overlaps while it rides along with the
		// target as a child.
		Rigidbody body = slotObject.AddComponent<Rigidbody>();
		body.isKinematic = true;

		AttackSlot slot = new AttackSlot();
		slot.Type = eType;
		slot.LocalPosition = vLocalPosition;
		slot.Listener = slotObject.AddComponent<AttackSlotListener>();
		return slot;
	}

	void Update()
	{
		UpdateApproachSlotPositions();
	}

	// Approach slots sit around the target in the camera's heading, so "front" is up the screen.
	void UpdateApproachSlotPositions()
	{
		// Only the camera's heading on the ground counts. When the camera looks straight down, the
		// flattened vector is near zero and the target's full rotation is used instead.
		Vector3 vForward = (Camera.main != null) ? Camera.main.transform.forward : m_transform.forward;
		vForward.y = 0.0f;
		Quaternion qHeading = (vForward.sqrMagnitude > 0.0001f) ? Quaternion.LookRotation(vForward, Vector3.up) : m_transform.rotation;
		for (int i = 0; i < m_approachSlots.Length; ++i)
		{
			m_approachSlots[i].CameraRelativePosition = m_transform.position + qHeading * m_approachSlots[i].LocalPosition;
		}
	}

	public float ParentWidth
	{
		get { return m_fParentWidth; }
	}

	public float ParentLength
	{
		get { return m_fParentLength; }
	}

	public AttackSlot GetAttackSlot(int nIndex)
	{
		return m_attackSlots[nIndex];
	}

	public GameObject GetAttackSlotUser(int nIndex)
	{
		return m_attackSlots[nIndex].User;
	}

	public bool IsAttackSlotFree(int nIndex)
	{
		return m_attackSlots[nIndex].Status == ESlotStatus.k_eFree;
	}

	public bool IsSwipeAttackSlot(int nIndex)
	{
		ESlotType eType = m_attackSlots[nIndex].Type;
		return eType == ESlotType.k_eSwipeLeft || eType == ESlotType.k_eSwipeRight;
	}

	public void AcquireAttackSlot(int nIndex, GameObject oUser)
	{
		m_attackSlots[nIndex].User = oUser;
		// The listener is handed the same user, so the slot and its listener agree on who holds
		// it.
		m_attackSlots[nIndex].Listener.User = oUser;
	}

	public void ReleaseAttackSlot(int nIndex)
	{
		m_attackSlots[nIndex].User = null;
		m_attackSlots[nIndex].Listener.User = null;
		m_attackSlots[nIndex].LastReleasedTime = Time.time;
	}

	public ApproachSlot GetApproachSlot(int nIndex)
	{
		return m_approachSlots[nIndex];
	}

	public GameObject GetApproachSlotUser(int nIndex)
	{
		return m_approachSlots[nIndex].User;
	}

	public bool IsApproachSlotFree(int nIndex)
	{
		return m_approachSlots[nIndex].User == null;
	}

	public bool IsFrontApproachSlotIndex(int nIndex)
	{
		return nIndex >= k_nFirstFrontApproachSlot;
	}

	public void AcquireApproachSlot(int nIndex, GameObject oUser)
	{
		m_approachSlots[nIndex].User = oUser;
	}

	public void ReleaseApproachSlot(int nIndex)
	{
		m_approachSlots[nIndex].User = null;
	}

	// Closest approach slot to vPosition among indices nMinIndex to nMaxIndex - 1 (-1 if none).
	public int GetClosestApproachSlot(Vector3 vPosition, int nMinIndex, int nMaxIndex)
	{
		return GetClosestApproachSlot(vPosition, nMinIndex, nMaxIndex, false);
	}

	public int GetClosestFreeApproachSlot(Vector3 vPosition, int nMinIndex, int nMaxIndex)
	{
		return GetClosestApproachSlot(vPosition, nMinIndex, nMaxIndex, true);
	}

	public bool IsNearestFrontApproachSlotFree(Vector3 vPosition)
	{
		// The front range 3 to 5 and the rear range 0 to 3 are never empty, so the index passed on
		// is always a real slot.
		int nIndex = GetClosestApproachSlot(vPosition, k_nFirstFrontApproachSlot, (int)ESlotType.k_eMaxNumApproach, false);
		return IsApproachSlotFree(nIndex);
	}

	public bool IsNearestRearApproachSlotFree(Vector3 vPosition)
	{
		int nIndex = GetClosestApproachSlot(vPosition, (int)ESlotType.k_eFirstApproachSlot, k_nFirstFrontApproachSlot, false);
		return IsApproachSlotFree(nIndex);
	}

	int GetClosestApproachSlot(Vector3 vPosition, int nMinIndex, int nMaxIndex, bool bFreeOnly)
	{
		int nClosest = -1;
		float fClosestDistSqr = float.MaxValue;
		// The range is clamped to the array, so bounds outside it narrow the search rather than
		// throw. An empty range, or only taken slots when bFreeOnly is set, leaves -1.
		for (int i = Mathf.Max(nMinIndex, 0); i < Mathf.Min(nMaxIndex, m_approachSlots.Length); ++i)
		{
			if (bFreeOnly && m_approachSlots[i].User != null)
			{
				continue;
			}
			// Height is ignored, and the strict comparison keeps the lower index on a tie.
			Vector3 vDelta = m_approachSlots[i].CameraRelativePosition - vPosition;
			vDelta.y = 0.0f;
			if (vDelta.sqrMagnitude < fClosestDistSqr)
			{
				fClosestDistSqr = vDelta.sqrMagnitude;
				nClosest = i;
			}
		}
		return nClosest;
	}
}
