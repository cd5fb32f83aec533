/*
 * Plays a one-off swap effect when the living player enters the trigger: a pooled particle system
 * at this object plus m_vSwapEffectOffset, optional slow motion and an optional 3D explosion
 * sound. The pool hash is resolved in Start, and OnPlaced rearms it.
 */
using UnityEngine;

public class VehicleSwapEffectListener : VehicleSwapListenerBase
{

	public bool m_bDoSlowMotion = true;
	public string m_sSwapEffectName;
	public Vector3 m_vSwapEffectOffset;
	public bool m_bExplosionSound = true;

	private Transform m_transform;

	private bool m_bTriggered;
	/// <summary>
	/// -1 means no effect: the name was empty or the cache was unavailable at Start, so nothing
	/// plays.
	/// </summary>
	private int m_nSwapEffectHashCode = -1;

	private void Awake()
	{
		this.m_transform = base.transform;
	}

	private void Start()
	{
		if(ParticleSystemCache.IsValid && !string.IsNullOrEmpty(this.m_sSwapEffectName))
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
			this.PlaySwapEffect();
		}
	}

	/// <summary>
	/// Stay repeats the enter check so a player already inside after rearming, or dead on entry,
	/// still fires it.
	/// </summary>
	private void OnTriggerStay(Collider collider)
	{
		if (this.m_bTriggered)
		{
			return;
		}
		if (collider.gameObject == LevelManager.GetPlayer1())
		{
			this.PlaySwapEffect();
		}
	}

	private void PlaySwapEffect()
	{
		if (LevelManager.IsPlayer1Alive())
		{
			if (ParticleSystemCache.IsValid && this.m_nSwapEffectHashCode != -1)
			{
				ParticleSystemCache.Get.Play(this.m_nSwapEffectHashCode, this.m_transform, this.m_vSwapEffectOffset, this.m_transform.rotation);
			}

			if (this.m_bDoSlowMotion && !LevelManager.Get.IsInSlowMotion)
			{
				LevelManager.Get.DoSlowMotion(true, false);
			}

			if (this.m_bExplosionSound)
			{
				AudioManager.Get.PlaySound3d(AudioManager.SoundType.k_eExplode, base.transform.position, 1f);
			}

			// Marked triggered only when the player was alive, so contacts while dead keep
			// retrying.
			this.m_bTriggered = true;
		}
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
