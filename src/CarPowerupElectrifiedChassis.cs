/*
 * Passive powerup: when an attacker hits the player's car the chassis charges with electricity for
 * a while; an attacker spinning into the car while it is charging explodes (AttackAI checks
 * IsCharging). The car's VFX show it charging, or charged and ready.
 */
using UnityEngine;

public class CarPowerupElectrifiedChassis : CarPowerupPassive
{
	public float m_fChargeTime = 2.0f;

	float m_fChargeEndTime;
	CarVFX m_carVFX;

	protected override void Awake()
	{
		base.Awake();
		m_carVFX = GetComponentInParent<CarVFX>();
	}

	protected override string GetABTestNameString()
	{
		return "ElectrifiedChassis";
	}

	protected override void DoUpdate()
	{
		base.DoUpdate();
		if (m_carVFX != null)
		{
			m_carVFX.EnableElectrifiedChassisCharging(IsCharging);
			m_carVFX.EnableElectrifiedChassisCharged(!IsCharging);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (enabled && !IsCharging && collision.gameObject.layer == CollisionLayers.k_nEnemy)
		{
			m_fChargeEndTime = Time.time + m_fChargeTime;
		}
	}

	public override void TransferFrom(CarPowerupPassive otherPowerup)
	{
		base.TransferFrom(otherPowerup);
		m_fChargeEndTime = ((CarPowerupElectrifiedChassis)otherPowerup).m_fChargeEndTime;
	}

	public bool IsCharging
	{
		get { return Time.time < m_fChargeEndTime; }
	}
}
