/*
 * Finds targets for a car powerup each frame, lets the player tap them, and applies an effect to
 * each tapped target when targeting ends. The constructor sizes a fixed cache of Target slots from
 * GetTargetType and tells LevelManager how many icons to use. Callers run StartTargeting, then
 * UpdateTargeting every frame, then EndTargeting. UpdateTargeting refills the slots from the
 * scene, filters them by angle and radius or down to one closest target, recounts valid and picked
 * slots, and while selecting turns newly began touches into picks. EndTargeting calls EffectTarget
 * on picked slots, empties every slot and spends one use if anything was picked.
 */
using UnityEngine;
using System.Collections.Generic;


public abstract class CarPowerupActive
{
	/// <summary>
	/// Sets how filled slots are narrowed: k_eRadius keeps every target inside the pick angle and
	/// radius, and k_eClosest keeps one chosen target in that range.
	/// </summary>
	public enum EPickType
	{
		k_eNone,
		k_eRadius,
		k_eClosest
	}

	/// <summary>
	/// Sets what fills the cache: the player car in one slot, or attackers in MaxNumAttackers
	/// slots. k_eNone creates no slots, which leaves m_oTargets null so UpdateTargeting and
	/// EndTargeting do nothing.
	/// </summary>
	public enum ETargetType
	{
		k_eNone,
		k_ePlayer,
		k_eAttacker
	}

	/// <summary>
	/// A reusable slot: it is filled while m_transform is non-null and picked while m_fPickedTime
	/// is above zero. Slots are emptied with Reset rather than removed, so an index keeps meaning
	/// the same slot from frame to frame.
	/// </summary>
	public class Target
	{
		public Collider m_collider = null;
		public Transform m_transform = null;
		public CarPhysics m_carPhysics = null;
		public IAttackAI m_attackAI = null;
		/// <summary>
		/// Angle in degrees between this car's forward and the flattened direction to the target;
		/// the distance is squared, so it is compared against squared radii. PickPlayer never sets
		/// either, so a player slot keeps zero and always passes the range test.
		/// </summary>
		public float m_fDetectionAngle = 0.0f;
		public float m_fDetectionDistance = 0.0f;
		/// <summary>
		/// The valid timer adds Time.deltaTime for each frame the slot stays in range; the picked
		/// time is the Time.time of the tap, with zero meaning not picked.
		/// </summary>
		public float m_fValidTimer = 0.0f;
		public float m_fPickedTime = 0.0f;

		public Target()
		{
			// Do Nothing
		}

		public void Reset()
		{
			m_collider = null;
			m_transform = null;
			m_carPhysics = null;
			m_attackAI = null;
			m_fDetectionAngle = 0.0f;
			m_fDetectionDistance = 0.0f;
			m_fValidTimer = 0.0f;
			m_fPickedTime = 0.0f;
		}
	}

	public const string k_sMessagesSheetTitle = "Messages";

	/// <summary>
	/// World-unit heights: the hit icon goes this far above the collider's top, and the select icon
	/// this far above the target's transform position.
	/// </summary>
	private const float k_fTargetHitIconOffset = 3.0f;
	private const float k_fTargetSelectIconOffset = 1.75f;

	/// <summary>
	/// Vector3.Angle never exceeds 180, so the default angle accepts a target in any direction and
	/// only the radius limits it.
	/// </summary>
	private const float k_fDefaultTargetPickAngle = 180.0f;
	private const float k_fDefaultTargetPickRadius = 16.5f;

	/// <summary>
	/// Added while selecting so a target near the edge does not drop out mid-tap; the default
	/// radius of 16.5 becomes 18, tested as 324 against the squared distance.
	/// </summary>
	private const float k_fPickAngleSelectionTolerance = 5.0f;
	private const float k_fPickRadiusSelectionTolerance = 1.5f;

	/// <summary>
	/// Bounds.Expand grows the total size by this amount, so each face of the touch box moves out
	/// by 0.75.
	/// </summary>
	private const float k_fTouchBoundsExpansion = 1.5f;


	protected GameObject m_gameObject = null;
	protected Transform m_transform = null;
	protected CarPhysics m_carPhysics = null;
	protected Target[] m_oTargets = null;

	/// <summary>
	/// Counts every touch present this frame while selecting, whatever its phase, not only touches
	/// that began.
	/// </summary>
	protected int m_nNumTouches = 0;
	protected int m_nNumValidTargets = 0;
	protected int m_nNumPickedTargets = 0;

	protected int m_nNumPowerupUsesRemaining = 0;
	/// <summary>
	/// Slot chosen by closest picking, or -1 for none; it persists across frames so a chosen or
	/// picked target stays chosen.
	/// </summary>
	protected int m_nClosestTargetIndex = -1;
	protected bool m_bIsSelecting = false;


	public int NumPowerupUsesRemaining
	{
		get
		{
			return m_nNumPowerupUsesRemaining;
		}
		// The HUD only shows the new count when the owner is active and LevelManager treats it as
		// a player, so decrements should go through this setter, as EndTargeting does.
		set
		{
			m_nNumPowerupUsesRemaining = value;

			if (m_gameObject.activeSelf == true && LevelManager.Get.IsAPlayer(m_gameObject) == true)
			{
				LevelManager.Get.GetIngameHUD().SetPowerDisplay(GetHudSpriteName(), m_nNumPowerupUsesRemaining);
			}
		}
	}

	public int NumValidTargets
	{
		get
		{
			return m_nNumValidTargets;
		}
	}

	public int NumPickedTargets
	{
		get
		{
			return m_nNumPickedTargets;
		}
	}

	public int NumTouches
	{
		get
		{
			return m_nNumTouches;
		}
	}

	public bool IsSelecting
	{
		get
		{
			return m_bIsSelecting;
		}
	}


	/// <summary>
	/// GetTargetType, GetPickType and GetHudSpriteName are called here, before any subclass
	/// constructor body runs, so overrides must not depend on fields that body sets.
	/// </summary>
	public CarPowerupActive(GameObject oParent, int nNumPowerupUses)
	{
		m_gameObject = oParent;
		m_transform = oParent.transform;
		m_carPhysics = oParent.GetComponent<CarPhysics>();

		int nNumTargets = CreateTargetCache();
		if (nNumTargets > 0)
		{
			int nNumIcons = nNumTargets;

			// Closest picking shows one target at a time and draws it with icon 0, so an attacker
			// cache of 6 slots asks for 6 icons in radius mode but only 1 in closest mode.
			if (GetPickType() == EPickType.k_eClosest)
			{
				nNumIcons = 1;
			}

			if (LevelManager.IsValid == true)
			{
				LevelManager.Get.NumPowerupHitIcons = nNumIcons;
				LevelManager.Get.NumPowerupTargetIcons = nNumIcons;
			}
		}

		NumPowerupUsesRemaining = nNumPowerupUses;
	}

	public abstract ETargetType GetTargetType();

	public abstract EPickType GetPickType();

	/// <summary>
	/// CanStartTargeting needs at least one valid target, and that count exists only after an
	/// earlier UpdateTargeting has run.
	/// </summary>
	public virtual void StartTargeting()
	{
		if (CanStartTargeting() == true)
		{
			m_bIsSelecting = true;
		}
	}

	/// <summary>
	/// The cache must be refreshed before counting and counting done before the icons are drawn.
	/// Touches are handled after the counts, so a pick made this frame shows in the select icons at
	/// once but reaches the counts and the HUD hint only on the next frame.
	/// </summary>
	public virtual void UpdateTargeting()
	{
		if (m_oTargets != null)
		{
			UpdateTargetCache();
			UpdateTargetCounts();
			UpdateTargetHitIcons();

			if (m_bIsSelecting == true)
			{
				m_nNumTouches = 0;

				if (Input.touchCount > 0)
				{
					Touch[] oTouches = Input.touches;
					int nNumTouches = Input.touchCount;

					for (int nTouch = 0; nTouch < nNumTouches; ++nTouch)
					{
						Touch oTouch = oTouches[nTouch];

						// Only touches that began this frame try to pick, so a finger held down
						// picks once.
						if (oTouch.phase == TouchPhase.Began)
						{
							ProcessTouch(oTouch.position);
						}

						++m_nNumTouches;
					}
				}

				UpdateTargetSelectIcons();
				UpdateTargetHUD();
			}
		}
	}

	/// <summary>
	/// Every picked slot gets EffectTarget before it is reset. RegisterNumAffected receives the
	/// picked count from the last UpdateTargetCounts rather than from a new count.
	/// </summary>
	public virtual void EndTargeting()
	{
		if (m_oTargets != null)
		{
			if (LevelManager.IsValid == true)
			{
				DeactivateTargetIcons();

				IngameHUD oHUD = LevelManager.Get.GetIngameHUD();
				// UpdateTargetHUD may have left the hint at k_eNone during selection; this
				// restores it.
				if (oHUD.GetSteeringHintState() != IngameHUD.SteeringHintState.k_eNormal)
				{
					oHUD.SetSteeringHintState(IngameHUD.SteeringHintState.k_eNormal);
				}
			}

			int nNumTargets = m_oTargets.Length;
			for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
			{
				Target oTarget = m_oTargets[nTarget];
				if (oTarget.m_transform != null)
				{
					if (oTarget.m_fPickedTime > 0.0f)
					{
						EffectTarget(oTarget);
					}

					oTarget.Reset();
				}
			}

			RegisterNumAffected(m_nNumPickedTargets);

			// One use is spent per targeting round, not per target: 3 picked targets cost one use,
			// and 0 picked cost none.
			if (m_nNumPickedTargets > 0)
			{
				--NumPowerupUsesRemaining;
			}

			m_nClosestTargetIndex = -1;
			m_nNumPickedTargets = 0;
			m_nNumValidTargets = 0;
			m_nNumTouches = 0;
			m_bIsSelecting = false;
		}
	}

	protected abstract void EffectTarget(Target oTarget);


	/// <summary>
	/// Copies only the remaining uses, through the setter, so the HUD is updated for this powerup.
	/// </summary>
	public virtual void TransferFrom(CarPowerupActive otherPowerup)
	{
		NumPowerupUsesRemaining = otherPowerup.NumPowerupUsesRemaining;
	}

	/// <summary>
	/// Hides the ready and picked icons for as many slots as the constructor gave LevelManager, and
	/// skips null entries.
	/// </summary>
	public void DeactivateTargetIcons()
	{
		if (LevelManager.IsValid == true)
		{
			int nNumTargetIcons = LevelManager.Get.NumPowerupTargetIcons;
			for (int nIcon = 0; nIcon < nNumTargetIcons; ++nIcon)
			{
				GameObject oReadyIcon = LevelManager.Get.PowerupTargetReadyIcons[nIcon];
				if (oReadyIcon != null)
				{
					oReadyIcon.SetActive(false);
				}

				GameObject oPickedIcon = LevelManager.Get.PowerupTargetPickedIcons[nIcon];
				if (oPickedIcon != null)
				{
					oPickedIcon.SetActive(false);
				}
			}
		}
	}

	public void DeactivateHitIcons()
	{
		if (LevelManager.IsValid == true)
		{
			int nNumHitIcons = LevelManager.Get.NumPowerupHitIcons;
			for (int nIcon = 0; nIcon < nNumHitIcons; ++nIcon)
			{
				GameObject oHitIcon = LevelManager.Get.PowerupHitIcons[nIcon];
				if (oHitIcon != null)
				{
					oHitIcon.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Also true when there are no valid targets, because both counts are then zero.
	/// </summary>
	public virtual bool IsFinished()
	{
		return (m_nNumPickedTargets == m_nNumValidTargets);
	}

	protected virtual float GetPickRadius()
	{
		return k_fDefaultTargetPickRadius;
	}

	protected virtual float GetPickAngle()
	{
		return k_fDefaultTargetPickAngle;
	}

	protected virtual bool ShowTargetHitIcons()
	{
		return true;
	}

	protected virtual bool ShowTargetSelectIcons()
	{
		return true;
	}

	/// <summary>
	/// An attacker counts only when its object is active and its car is a land vehicle and alive;
	/// subclasses may override this test.
	/// </summary>
	protected virtual bool IsValidAttacker(AttackAIManager.AttackerInstance attackerInstance)
	{
		if (attackerInstance.CachedGameObject.activeSelf == true && attackerInstance.CachedCarPhysics.IsLandVehicle == true && attackerInstance.CachedCarPhysics.IsAlive == true)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Called once from EndTargeting with the number of picked targets.
	/// </summary>
	protected virtual void RegisterNumAffected(int numAffected)
	{
		// Do Nothing
	}

	public virtual string GetHudPromptPrefsString()
	{
		return null;
	}

	public virtual string GetHudPromptStringName()
	{
		return null;
	}

	public virtual string GetHudSpriteName()
	{
		return null;
	}


	/// <summary>
	/// k_eNone adds no slots, so this returns 0 and m_oTargets stays null. PickAttackers writes cop
	/// attackers and then special attackers into consecutive slots, so their combined counts must
	/// not exceed MaxNumAttackers.
	/// </summary>
	private int CreateTargetCache()
	{
		List<Target> oTargets = new List<Target>();

		switch (GetTargetType())
		{
			case ETargetType.k_ePlayer:
			{
				oTargets.Add(new Target());

				break;
			}
			case ETargetType.k_eAttacker:
			{
				int nMaxNumAttackers = AttackAIManager.Get.MaxNumAttackers;
				for (int nAttacker = 0; nAttacker < nMaxNumAttackers; ++nAttacker)
				{
					oTargets.Add(new Target());
				}

				break;
			}
		}

		int nTargetCount = oTargets.Count;
		if (nTargetCount > 0)
		{
			m_oTargets = oTargets.ToArray();

			return nTargetCount;
		}

		return 0;
	}

	/// <summary>
	/// Slot filling restarts at index 0 every frame, and the narrowing step for the pick type then
	/// works on those freshly written slots.
	/// </summary>
	private void UpdateTargetCache()
	{
		int nTargetIndex = 0;

		switch (GetTargetType())
		{
			case ETargetType.k_ePlayer:
			{
				PickPlayer(ref nTargetIndex);

				break;
			}
			case ETargetType.k_eAttacker:
			{
				PickAttackers(ref nTargetIndex);

				break;
			}
		}

		switch (GetPickType())
		{
			case EPickType.k_eRadius:
			{
				ChooseTargetsInRadius();
				break;
			}
			case EPickType.k_eClosest:
			{
				ChooseClosestTarget();
				break;
			}
		}
	}

	/// <summary>
	/// Allowed while playing, or while waiting to play if the first tutorial run is not completed;
	/// in both cases the car must be alive and a valid target must exist.
	/// </summary>
	private bool CanStartTargeting()
	{
		if (LevelManager.IsValid == true && m_carPhysics.IsAlive == true)
		{
			bool bCanStartTargeting = (LevelManager.State == LevelManager.ELevelState.k_ePlaying);

			if (bCanStartTargeting == false && LevelManager.State == LevelManager.ELevelState.k_eWaitToPlay)
			{
				if (Tutorial.CompletedRun1 == false)
				{
					bCanStartTargeting = true;
				}
			}

			return (bCanStartTargeting == true && m_nNumValidTargets > 0);
		}

		return false;
	}

	/// <summary>
	/// Rewrites slot 0 from LevelManager's player 1 every frame without touching its picked time,
	/// so a pick survives between frames.
	/// </summary>
	private void PickPlayer(ref int nTargetIndex)
	{
		Target oTarget = m_oTargets[nTargetIndex];
		oTarget.m_collider = LevelManager.GetPlayer1().collider;
		oTarget.m_transform = LevelManager.GetPlayer1().transform;
		oTarget.m_carPhysics = LevelManager.GetPlayer1CarPhysics();

		++nTargetIndex;
	}

	/// <summary>
	/// Each attacker array entry keeps a fixed slot by its position, so 4 cops and 2 specials fill
	/// slots 0 to 3 and 4 to 5. An entry that fails IsValidAttacker resets its slot, which also
	/// drops any pick on it.
	/// </summary>
	private void PickAttackers(ref int nTargetStartIndex)
	{
		if (AttackAIManager.IsValid == true)
		{
			int nTargetIndex = nTargetStartIndex;

			AttackAIManager.AttackerInstance[] oCopAttackers = AttackAIManager.Get.CopAttackers;
			if (oCopAttackers != null)
			{
				int nNumCopAttackers = oCopAttackers.Length;
				for (int nAttacker = 0; nAttacker < nNumCopAttackers; ++nAttacker)
				{
					AttackAIManager.AttackerInstance oCopAttacker = oCopAttackers[nAttacker];

					if (IsValidAttacker(oCopAttacker) == true)
					{
						SetTarget(nTargetIndex, oCopAttacker);
					}
					else
					{
						m_oTargets[nTargetIndex].Reset();
					}

					++nTargetIndex;
				}
			}

			AttackAIManager.AttackerInstance[] oSpecialAttackers = AttackAIManager.Get.SpecialAttackers;
			if (oSpecialAttackers != null)
			{
				int nNumSpecialAttackers = oSpecialAttackers.Length;
				for (int nAttacker = 0; nAttacker < nNumSpecialAttackers; ++nAttacker)
				{
					AttackAIManager.AttackerInstance oSpecialAttacker = oSpecialAttackers[nAttacker];

					if (IsValidAttacker(oSpecialAttacker) == true)
					{
						SetTarget(nTargetIndex, oSpecialAttacker);
					}
					else
					{
						m_oTargets[nTargetIndex].Reset();
					}

					++nTargetIndex;
				}
			}

			nTargetStartIndex = nTargetIndex;
		}
	}

	/// <summary>
	/// Height is zeroed so angle and distance are measured in the horizontal plane; an attacker 3
	/// units ahead and 4 to the side gives a squared distance of 25 and an angle of about 53
	/// degrees. The picked time and valid timer are left alone so a pick persists.
	/// </summary>
	private void SetTarget(int nTargetIndex, AttackAIManager.AttackerInstance attackerInstance)
	{
		Target oTarget = m_oTargets[nTargetIndex];

		Transform oAttackerTransform = attackerInstance.CachedTransform;
		Vector3 oAttackerPosition = oAttackerTransform.position;

		Vector3 oRelativePosition = oAttackerPosition - m_transform.position;
		oRelativePosition.y = 0.0f;

		oTarget.m_collider = attackerInstance.CachedCollider;
		oTarget.m_transform = oAttackerTransform;
		oTarget.m_carPhysics = attackerInstance.CachedCarPhysics;
		oTarget.m_attackAI = attackerInstance.CachedAttackAI;
		oTarget.m_fDetectionAngle = Vector3.Angle(m_transform.forward, oRelativePosition.normalized);
		oTarget.m_fDetectionDistance = oRelativePosition.sqrMagnitude;
	}

	/// <summary>
	/// Picked slots skip the range test and only accumulate time while their transform exists. An
	/// unpicked slot out of range is reset: with the defaults, squared distance 300 fails against
	/// 272.25 but passes while selecting against 324.
	/// </summary>
	private void ChooseTargetsInRadius()
	{
		float fPickAngle = GetPickAngle();
		float fPickRadius = GetPickRadius();

		if (m_bIsSelecting == true)
		{
			fPickAngle += k_fPickAngleSelectionTolerance;
			fPickRadius += k_fPickRadiusSelectionTolerance;
		}

		float fSqrPickRadius = fPickRadius * fPickRadius;

		int nNumTargets = m_oTargets.Length;
		for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
		{
			Target oTarget = m_oTargets[nTarget];
			// Once picked, a target stays picked even if it leaves the range.
			if (oTarget.m_fPickedTime > 0.0f)
			{
				if (oTarget.m_transform != null)
				{
					oTarget.m_fValidTimer += Time.deltaTime;
				}
				else
				{
					oTarget.Reset();
				}

				continue;
			}

			if (oTarget.m_transform != null)
			{
				if (oTarget.m_fDetectionAngle <= fPickAngle && oTarget.m_fDetectionDistance <= fSqrPickRadius)
				{
					oTarget.m_fValidTimer += Time.deltaTime;
				}
				else
				{
					oTarget.Reset();
				}
			}
		}
	}

	/// <summary>
	/// Keeps the current choice while it is picked; otherwise it scans every filled slot for the
	/// nearest in range and resets slots out of range. A nearer target replaces the current choice
	/// only when both have attack AI and the new one is signalling an attack, so a player target
	/// chosen once stays chosen.
	/// </summary>
	private void ChooseClosestTarget()
	{
		int nClosestIndex = -1;

		float fPickAngle = GetPickAngle();
		float fPickRadius = GetPickRadius();

		if (m_bIsSelecting == true)
		{
			fPickAngle += k_fPickAngleSelectionTolerance;
			fPickRadius += k_fPickRadiusSelectionTolerance;
		}

		float fSqrPickRadius = fPickRadius * fPickRadius;
		// Starting at the squared radius lets any in-range target win; because the test is <=,
		// ties go to the later slot.
		float fSqrClosestRadius = fSqrPickRadius;

		if (m_nClosestTargetIndex != -1)
		{
			Target oTarget = m_oTargets[m_nClosestTargetIndex];

			if (oTarget.m_transform != null)
			{
				// A picked choice locks selection, and the scan below, with its resets and timers,
				// is skipped for the whole frame.
				if (oTarget.m_fPickedTime > 0.0f)
				{
					oTarget.m_fValidTimer += Time.deltaTime;
					return;
				}
			}
			else
			{
				m_nClosestTargetIndex = -1;
			}
		}

		int nNumTargets = m_oTargets.Length;
		for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
		{
			Target oTarget = m_oTargets[nTarget];

			if (oTarget.m_transform != null)
			{
				float fSqrTargetDistance = oTarget.m_fDetectionDistance;

				if (oTarget.m_fDetectionAngle <= fPickAngle && fSqrTargetDistance <= fSqrPickRadius)
				{
					if (fSqrTargetDistance <= fSqrClosestRadius)
					{
						fSqrClosestRadius = fSqrTargetDistance;
						nClosestIndex = nTarget;
					}

					oTarget.m_fValidTimer += Time.deltaTime;
				}
				else
				{
					// The choice fell out of range, so it is cleared and the nearest in-range
					// target is taken below.
					if (nTarget == m_nClosestTargetIndex)
					{
						m_nClosestTargetIndex = -1;
					}

					oTarget.Reset();
				}
			}
		}

		// Example: choice 2 not signalling and nearest 5 signalling switches to 5; both signalling
		// switches only if 5 has the greater TimeSignallingAttack; if 5 is not signalling, 2 is
		// kept even though 5 is nearer.
		if (nClosestIndex != -1)
		{
			if (m_nClosestTargetIndex == -1)
			{
				m_nClosestTargetIndex = nClosestIndex;
			}
			else
			{
				IAttackAI oNewClosestAI = m_oTargets[nClosestIndex].m_attackAI;
				IAttackAI oCurClosestAI = m_oTargets[m_nClosestTargetIndex].m_attackAI;

				if (oNewClosestAI != null && oCurClosestAI != null && oNewClosestAI.IsSignallingAttack == true)
				{
					if (oCurClosestAI.IsSignallingAttack == true)
					{
						float fNewTime = oNewClosestAI.TimeSignallingAttack;
						float fCurTime = oCurClosestAI.TimeSignallingAttack;

						if (fNewTime > fCurTime)
						{
							m_nClosestTargetIndex = nClosestIndex;
						}
					}
					else
					{
						m_nClosestTargetIndex = nClosestIndex;
					}
				}
			}
		}
		else
		{
			m_nClosestTargetIndex = -1;
		}
	}

	/// <summary>
	/// Radius mode counts every filled slot and its picks; closest mode counts at most one of each,
	/// taken from the chosen slot.
	/// </summary>
	private void UpdateTargetCounts()
	{
		m_nNumValidTargets = 0;
		m_nNumPickedTargets = 0;

		switch (GetPickType())
		{
			case EPickType.k_eRadius:
			{
				int nNumTargets = m_oTargets.Length;
				for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
				{
					Target oTarget = m_oTargets[nTarget];

					if (oTarget.m_transform != null)
					{
						++m_nNumValidTargets;

						if (oTarget.m_fPickedTime > 0.0f)
						{
							++m_nNumPickedTargets;
						}
					}
				}

				break;
			}
			case EPickType.k_eClosest:
			{
				if (m_nClosestTargetIndex != -1)
				{
					m_nNumValidTargets = 1;

					if (m_oTargets[m_nClosestTargetIndex].m_fPickedTime > 0.0f)
					{
						m_nNumPickedTargets = 1;
					}
				}

				break;
			}
		}
	}

	/// <summary>
	/// Hit icons are all hidden while selecting. Otherwise radius mode pairs hit icon i with slot i
	/// and closest mode uses icon 0, which relies on the icon counts set in the constructor.
	/// </summary>
	private void UpdateTargetHitIcons()
	{
		if (LevelManager.IsValid == true)
		{
			LevelManager oLevelManager = LevelManager.Get;

			if (m_bIsSelecting == true)
			{
				int nNumHitIcons = oLevelManager.NumPowerupHitIcons;

				for (int nIcon = 0; nIcon < nNumHitIcons; ++nIcon)
				{
					oLevelManager.PowerupHitIcons[nIcon].SetActive(false);
				}
			}
			else if (ShowTargetHitIcons() == true)
			{
				switch (GetPickType())
				{
					case EPickType.k_eRadius:
					{
						int nNumTargets = m_oTargets.Length;
						for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
						{
							SetTargetHitIcon(m_oTargets[nTarget], oLevelManager.PowerupHitIcons[nTarget]);
						}

						break;
					}
					case EPickType.k_eClosest:
					{
						Target oClosestTarget = null;
						if (m_nClosestTargetIndex != -1)
						{
							oClosestTarget = m_oTargets[m_nClosestTargetIndex];
						}

						SetTargetHitIcon(oClosestTarget, oLevelManager.PowerupHitIcons[0]);

						break;
					}
				}
			}
		}
	}

	private void SetTargetHitIcon(Target target, GameObject hitIcon)
	{
		if (target != null && target.m_transform != null)
		{
			Bounds oBounds = target.m_collider.bounds;

			// The icon sits at the collider's top plus 3: a center at height 1 with a vertical
			// extent of 0.8 puts it at 4.8.
			hitIcon.transform.position = oBounds.center + Vector3.up * (k_fTargetHitIconOffset + oBounds.extents.y);
			hitIcon.SetActive(true);
		}
		else
		{
			hitIcon.SetActive(false);
		}
	}

	/// <summary>
	/// Runs only in the selecting branch of UpdateTargeting, pairing icon i with slot i, or using
	/// icon 0 for closest picking.
	/// </summary>
	private void UpdateTargetSelectIcons()
	{
		if (LevelManager.IsValid == true && ShowTargetSelectIcons() == true)
		{
			Transform oCameraTransform = Camera.main.transform;
			LevelManager oLevelManager = LevelManager.Get;

			switch (GetPickType())
			{
				case EPickType.k_eRadius:
				{
					int nNumTargets = m_oTargets.Length;
					for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
					{
						SetTargetSelectIcon(m_oTargets[nTarget], oLevelManager.PowerupTargetReadyIcons[nTarget], oLevelManager.PowerupTargetPickedIcons[nTarget], oCameraTransform);
					}

					break;
				}
				case EPickType.k_eClosest:
				{
					Target oClosestTarget = null;
					if (m_nClosestTargetIndex != -1)
					{
						oClosestTarget = m_oTargets[m_nClosestTargetIndex];
					}

					SetTargetSelectIcon(oClosestTarget, oLevelManager.PowerupTargetReadyIcons[0], oLevelManager.PowerupTargetPickedIcons[0], oCameraTransform);

					break;
				}
			}
		}
	}

	/// <summary>
	/// Shows the picked icon for a picked target and the ready icon otherwise, hiding the other
	/// one, then places the icon 1.75 above the target and turns it toward the camera.
	/// </summary>
	private void SetTargetSelectIcon(Target target, GameObject readyIcon, GameObject pickedIcon, Transform cameraTransform)
	{
		if (target != null && target.m_transform != null)
		{
			GameObject oIconToSet = null;

			if (target.m_fPickedTime > 0.0f)
			{
				oIconToSet = pickedIcon;
				readyIcon.SetActive(false);
			}
			else
			{
				oIconToSet = readyIcon;
				pickedIcon.SetActive(false);
			}

			Vector3 oTargetPosition = target.m_transform.position + (Vector3.up * k_fTargetSelectIconOffset);
			oIconToSet.transform.position = oTargetPosition;
			oIconToSet.transform.LookAt(cameraTransform);
			oIconToSet.SetActive(true);
		}
		else
		{
			readyIcon.SetActive(false);
			pickedIcon.SetActive(false);
		}
	}

	/// <summary>
	/// The hint stays k_eNone while valid targets remain unpicked and becomes k_eNormal when all
	/// are picked or none are valid; the HUD is only set when the state changes.
	/// </summary>
	private void UpdateTargetHUD()
	{
		bool bSelectionFinished = false;

		if (m_nNumValidTargets > 0)
		{
			if (m_nNumPickedTargets == m_nNumValidTargets)
			{
				bSelectionFinished = true;
			}
		}
		else
		{
			bSelectionFinished = true;
		}

		IngameHUD.SteeringHintState eHint = IngameHUD.SteeringHintState.k_eNone;
		if (bSelectionFinished == true)
		{
			eHint = IngameHUD.SteeringHintState.k_eNormal;
		}

		IngameHUD oHUD = LevelManager.Get.GetIngameHUD();
		if (oHUD.GetSteeringHintState() != eHint)
		{
			oHUD.SetSteeringHintState(eHint);
		}
	}

	private void ProcessTouch(Vector2 vTouch)
	{
		Camera oCamera = LevelManager.GetCamera();
		if (! oCamera)
		{
			return;
		}

		// The touch is taken to the near clip plane and a ray is cast from the camera through that
		// point.
		Vector3 vWorldPos = oCamera.ScreenToWorldPoint(new Vector3(vTouch.x, vTouch.y, oCamera.nearClipPlane));
		Vector3 vDir = (vWorldPos - LevelManager.GetCameraTransform().position).normalized;
		// A horizontal ray never reaches the height planes, so the touch is ignored.
		if (vDir.y == 0.0f)
		{
			return;
		}

		float fDriveHeight = LevelManager.GetDriveHeight(true);
		float fFlyHeight = LevelManager.GetFlyHeight();

		// Distance along the ray to each height plane: a near point at height 20 with drive height
		// 0 and a ray y of -0.5 gives 40, which lands at height 0.
		float fDriveDistance = (vWorldPos.y - fDriveHeight) / Mathf.Abs(vDir.y);
		float fFlyDistance = (vWorldPos.y - fFlyHeight) / Mathf.Abs(vDir.y);

		Vector3 vDriveWorldPos = vWorldPos + vDir * fDriveDistance;
		Vector3 vFlyWorldPos = vWorldPos + vDir * fFlyDistance;

		switch (GetPickType())
		{
			case EPickType.k_eRadius:
			{
				int nNumTargets = m_oTargets.Length;
				for (int nTarget = 0; nTarget < nNumTargets; ++nTarget)
				{
					Target oTarget = m_oTargets[nTarget];

					if (oTarget.m_carPhysics != null)
					{
						if (oTarget.m_fPickedTime > 0.0f)
						{
							continue;
						}

						// Air vehicles are tested at the fly-height point and others at the
						// drive-height point.
						Vector3 vWorldPoint = (oTarget.m_carPhysics.IsAirVehicle == true ? vFlyWorldPos : vDriveWorldPos);
						if (HasTargetBeenPicked(oTarget, vWorldPoint) == true)
						{
							oTarget.m_fPickedTime = Time.time;
							// One touch picks at most one target, the first matching slot.
							break;
						}
					}
				}

				break;
			}
			case EPickType.k_eClosest:
			{
				// In closest mode only the chosen slot can be picked, and a slot already picked is
				// left as it is.
				if (m_nClosestTargetIndex != -1)
				{
					Target oTarget = m_oTargets[m_nClosestTargetIndex];

					if (oTarget.m_carPhysics != null)
					{
						if (oTarget.m_fPickedTime > 0.0f)
						{
							break;
						}

						Vector3 vWorldPoint = (oTarget.m_carPhysics.IsAirVehicle == true ? vFlyWorldPos : vDriveWorldPos);
						if (HasTargetBeenPicked(oTarget, vWorldPoint) == true)
						{
							oTarget.m_fPickedTime = Time.time;
						}
					}
				}

				break;
			}
		}
	}

	/// <summary>
	/// Uses the collider on the target's transform, not the cached m_collider. Contains is a 3D
	/// test, so the plane point must also fall inside the grown box vertically.
	/// </summary>
	private bool HasTargetBeenPicked(Target target, Vector3 vWorldPos)
	{
		if (target.m_transform != null)
		{
			Collider oCollider = target.m_transform.collider;
			if (oCollider != null)
			{
				Bounds oBounds = oCollider.bounds;
				oBounds.Expand(k_fTouchBoundsExpansion);

				if (oBounds.Contains(vWorldPos) == true)
				{
					return true;
				}
			}
		}

		return false;
	}
}
