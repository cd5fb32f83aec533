/*
 * Starts a vehicle swap when the player's car, with health above zero, enters the trigger. It can
 * apply slow motion, asks VehicleSwapManager to swap to m_eVehicleType with the swap-back timeout
 * and control-transfer flag, and plays a pooled particle effect at the parent transform. It fires
 * once per placement, and OnPlaced rearms it.
 */
using UnityEngine;
using System.Collections;

public class VehicleSwapListener : VehicleSwapListenerBase
{
	public VehicleSwapManager.EVehicleType m_eVehicleType = VehicleSwapManager.EVehicleType.k_eNone;
	public bool m_bDoSlowMotion = false;
	public float m_fSwapBackTimeout = 15f;
	public bool m_bTransferControl = true;
	public string m_sSwapEffectName;

	private Transform m_transform;

	private bool m_bTriggered;

	private int m_nSwapEffectHashCode = -1;

	private void Awake()
	{
		this.m_transform = base.transform;
	}

	private void Start()
	{
		if (ParticleSystemCache.IsValid && !string.IsNullOrEmpty(this.m_sSwapEffectName))
		{
			this.m_nSwapEffectHashCode = ParticleSystemCache.Get.GetPoolHashCode(this.m_sSwapEffectName);
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		if(this.m_bTriggered)
		{
			return;
		}
		if (collider.gameObject == LevelManager.GetPlayer1())
		{
			this.DoVehicleSwap();
		}
	}

	private void OnTriggerStay(Collider collider)
	{
		if(this.m_bTriggered)
		{
			return;
		}
		if (collider.gameObject == LevelManager.GetPlayer1())
		{
			this.DoVehicleSwap();
		}
	}

	private void DoVehicleSwap()
	{
		if (LevelManager.GetPlayer1CarPhysics().GetHealth() > 0)
		{
			if (VehicleSwapManager.IsValid)
			{
				if (this.m_bDoSlowMotion && !LevelManager.Get.IsInSlowMotion)
				{
					LevelManager.Get.DoSlowMotion(true, false);
				}

				// With k_eNone the swap itself is skipped, but slow motion and the effect still
				// run.
				if (this.m_eVehicleType != VehicleSwapManager.EVehicleType.k_eNone)
				{
					// The swap is deferred by the coroutine to the end of the frame rather than
					// run inside the physics callback.
					this.StartCoroutine(this.DelayedVehicleSwap());
				}

				if (ParticleSystemCache.IsValid && this.m_nSwapEffectHashCode != -1)
				{
					// Plays at the parent transform with no offset or rotation.
					ParticleSystemCache.Get.Play(this.m_nSwapEffectHashCode, this.m_transform.parent, Vector3.zero, Quaternion.identity);
				}
			}
			// Set even when the manager is absent, so that case does not retry; a car with zero
			// health leaves it unset, so stay contacts retry.
			this.m_bTriggered = true;
		}
	}

	private IEnumerator DelayedVehicleSwap()
	{
		yield return new WaitForEndOfFrame();
		VehicleSwapManager.Get.DoVehicleSwap(this.m_eVehicleType, this.m_fSwapBackTimeout, this.m_bTransferControl);
	}

	public override void OnPlaced()
	{
		this.m_bTriggered = false;
	}

	public bool Triggered
	{
		get { return this.m_bTriggered; }
	}
}
