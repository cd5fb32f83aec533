/*
 * Grows a capsule trigger after Drop, holds it, shrinks it back and then deactivates the object,
 * while counting cop cars reported as slicked. UpdateTrigger runs the stage machine each frame,
 * ChangeStage stamps the stage start time, and reaching k_eNone writes the count to StatsManager.
 * A particle system loaded from Resources by name is parented to the slick and played on each
 * Drop.
 */
using UnityEngine;

public class OilSlickController : MonoBehaviour
{
	public string m_sOilSlickParticleName = "OilSlick";
	public float m_fGrowthTime = 0.95f;
	public float m_fShrinkTime = 1.25f;
	public float m_fShrinkDelay = 3.25f;
	public float m_fTriggerEndRadius = 0.75f;
	public float m_fTriggerEndHeight = 11.5f;

	private enum EStage
	{
		k_eNone = 0,

		k_eGrowing,
		k_eHolding,
		k_eShrinking,
	}

	/// <summary>
	/// Starts at k_eNone, so the trigger keeps its authored size until Drop.
	/// </summary>
	private EStage m_eStage;
	private float m_fStageTime;
	private CapsuleCollider m_oTrigger;
	private float m_fTriggerStartRadius;
	private float m_fTriggerStartHeight;
	private GameObject m_oOilSlickParticleObject;
	private ParticleSystem m_oOilSlickParticleSystem;

	private int m_nNumCopCarsOilSlicked;

	void Awake()
	{
		// Size changes need a CapsuleCollider; without one UpdateTrigger does nothing, though Drop
		// still plays the particles.
		if (collider != null 
		&& (collider as CapsuleCollider) != null)
		{
			m_oTrigger = collider as CapsuleCollider;
			m_fTriggerStartRadius = m_oTrigger.radius;
			m_fTriggerStartHeight = m_oTrigger.height;
		}

		if (string.IsNullOrEmpty(m_sOilSlickParticleName) == false)
		{
			GameObject oilSlickPrefab = Resources.Load(m_sOilSlickParticleName) as GameObject;

			if(oilSlickPrefab != null)
			{
				// Create the oil slick particle
				m_oOilSlickParticleObject = Instantiate(oilSlickPrefab, Vector3.zero, Quaternion.identity) as GameObject;

				if (m_oOilSlickParticleObject != null)
				{
					m_oOilSlickParticleObject.transform.parent = transform;
					m_oOilSlickParticleObject.transform.localPosition = Vector3.zero;
		 			m_oOilSlickParticleObject.transform.localRotation = Quaternion.identity;

					m_oOilSlickParticleSystem = m_oOilSlickParticleObject.GetComponent<ParticleSystem>();
				}
			}
		}
	}

	void Update()
	{
		UpdateTrigger();
	}
	
	private void UpdateTrigger()
	{
		if (m_oTrigger != null)
		{
			switch (m_eStage)
			{
				case EStage.k_eGrowing:
					if (Time.time > m_fStageTime + m_fGrowthTime)
					{
						ChangeStage(EStage.k_eHolding);
					}
					else
					{
						// The factor is elapsed time over stage length, capped at 1, so 0.475 s
						// into a 0.95 s growth gives 0.5, eased from start to end size.
						float fFactor = Mathf.Min((Time.time - m_fStageTime) / m_fGrowthTime, 1f);
						m_oTrigger.radius = MathUtils.EaseOutExpo(m_fTriggerStartRadius, m_fTriggerEndRadius, fFactor);
						m_oTrigger.height = MathUtils.EaseOutExpo(m_fTriggerStartHeight, m_fTriggerEndHeight, fFactor);
					}
				break;
				case EStage.k_eHolding:
					if (Time.time > m_fStageTime + m_fShrinkDelay)
					{
						ChangeStage(EStage.k_eShrinking);
					}
				break;
				case EStage.k_eShrinking:
					if (Time.time > m_fStageTime + m_fShrinkTime)
					{
						ChangeStage(EStage.k_eNone);
					}

					// Size is still written on the frame that switches to k_eNone, where the
					// factor caps at 1 and the capsule is back at its start size.
					float fFactorShrink = Mathf.Min((Time.time - m_fStageTime) / m_fShrinkTime, 1f);
					m_oTrigger.radius = MathUtils.EaseOutExpo(m_fTriggerEndRadius, m_fTriggerStartRadius, fFactorShrink);
					m_oTrigger.height = MathUtils.EaseOutExpo(m_fTriggerEndHeight, m_fTriggerStartHeight, fFactorShrink);
				break;
			}
		}
	}

	private void ChangeStage(EStage eNewStage)
	{
		// Repeating the current stage does nothing, so Reset on an idle slick neither records
		// stats nor deactivates it.
		if (eNewStage != m_eStage)
		{
			m_eStage = eNewStage;
			m_fStageTime = Time.time;

			if (m_eStage == EStage.k_eNone)
			{
				ZalnoviaSingleton<StatsManager>.Get.SetInt("CopCarsOilSlickedTogether", m_nNumCopCarsOilSlicked);

				gameObject.SetActive(false);
			}
		}
	}

	public void Reset()
	{
		ChangeStage(EStage.k_eNone);
	}

	public void Drop(TrackTile tile)
	{
		// The count restarts on each drop, so the value recorded at k_eNone covers only this
		// slick.
		m_nNumCopCarsOilSlicked = 0;
		ChangeStage(EStage.k_eGrowing);

		// play particles
		if(m_oOilSlickParticleSystem != null)
		{
			m_oOilSlickParticleSystem.Play();
		}
	}

	public void RegisterCopCarOilSlicked(GameObject oCopCar)
	{
		m_nNumCopCarsOilSlicked++;
		ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopCarsOilSlicked", 1);

		if (AttackAIManager.IsValid)
		{
			// SWAT is checked first, so a car counted as SWAT is not also counted as agency.
			if (AttackAIManager.Get.IsSWATAttacker(oCopCar))
			{
				ZalnoviaSingleton<StatsManager>.Get.IncrementInt("SWATCopCarsOilSlicked", 1);
			}
			else if (AttackAIManager.Get.IsAgencyAttacker(oCopCar))
			{
				ZalnoviaSingleton<StatsManager>.Get.IncrementInt("AgencyCopCarsOilSlicked", 1);
			}
		}
	}
}
