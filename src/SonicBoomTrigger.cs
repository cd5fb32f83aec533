/*
 * Counts hits per activation: OnEnable clears the tallies, OnTriggerEnter pushes and classifies
 * each entering collider, and the first entry starts DelayedDeactivate, which reports the total
 * and turns the object off.
 */
using UnityEngine;
using System.Collections;

//Loaded by the SonicBoom power-up.  Pushes back rigidbodies caught in a short blast radius and records what was hit.

public class SonicBoomTrigger : MonoBehaviour 
{
	public float m_fRepulseForceScale = 95.0f;		//Scalar to multiply our repulse force by.

	private int m_nNumObjectsHit = 0;
	private int m_nNumCopsHit = 0;
	private bool m_bHitSWAT = false;
	private bool m_bStartedDeactivation = false;

	//=================================================================================================================

	private void OnEnable()
	{
		m_nNumObjectsHit = 0;
		m_nNumCopsHit = 0;
		m_bHitSWAT = false;
		m_bStartedDeactivation = false;
	}

	private void OnTriggerEnter(Collider coll)
	{
		Rigidbody body = coll.attachedRigidbody;

		if(body != null)
		{
			Vector3 vDir = (coll.transform.position - transform.position);							
			vDir.y = 0.0f;
			vDir.Normalize();
			// The impulse is scaled by mass, so each body gains the same speed change, 95 by
			// default, along the flattened direction; a body directly above or below gets a zero
			// direction and no push.
			body.AddForce( (vDir * body.mass) * m_fRepulseForceScale, ForceMode.Impulse);			
		}

		GameObject recipient = coll.gameObject;

		switch((LayerMask.LayerToName(recipient.layer)))
		{
			case "Breakable":
				PropDamageController propController = recipient.GetComponent<PropDamageController>();
				if(propController != null && propController.Breakable == true)
				{
					if(propController.m_propCategory == PropDamageController.EPropCategory.k_eGiantAxeman)
					{
						ZalnoviaSingleton<StatsManager>.Get.IncrementInt("SonicBoomGiantAxeman", 1);
					}
			
					m_nNumObjectsHit++;
				}			
				break;
			case "AI":
				//AI vehicles
				if(AttackAIManager.IsValid == true)
				{
					if(AttackAIManager.Get.IsSWATAttacker(recipient) == true)
					{
						m_bHitSWAT = true;
					}
					else
					{
						m_nNumCopsHit++;
					}

					// The equality is tested on every AI entry, SWAT ones included, so the
					// full-wave stats are added each time an entry finds the non-SWAT count at
					// MaxNumAttackers minus 1.
					if(m_nNumCopsHit == AttackAIManager.Get.MaxNumAttackers - 1)	//-1 because we don't want to count the player.
					{
						ZalnoviaSingleton<StatsManager>.Get.IncrementInt("SonicBoomFullWave", 1);

						if(m_bHitSWAT == true)
						{
							ZalnoviaSingleton<StatsManager>.Get.IncrementInt("SonicBoomFullWaveAndSWAT", 1);
						}
					}
				}
				
				m_nNumObjectsHit++;
				break;
			case "Hedges":
				//Hedges
				m_nNumObjectsHit++;
				break;
			default:
				break;
		}

		if(m_bStartedDeactivation == false)
		{
			StartCoroutine(DelayedDeactivate());
		}
	}

	private IEnumerator DelayedDeactivate()
	{
		m_bStartedDeactivation = true;

		// Waiting for the end of frame lets other colliders entering in the same frame be counted
		// before the total is reported and the object is deactivated.
		yield return new WaitForEndOfFrame();

		ZalnoviaSingleton<StatsManager>.Get.IncrementInt("NumSonicBoomHits", m_nNumObjectsHit);
		gameObject.SetActive(false);
	}

}
