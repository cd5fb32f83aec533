/*
 * Base of the passive powerups, the ones that work on their own while the player's car is alive
 * (beside CarPowerupActive, the ones the player aims). Each may be switched off by an A/B test
 * attribute "<name>.Enabled" set to "false"; DoUpdate runs every frame the car is alive.
 */
using UnityEngine;

public class CarPowerupPassive : MonoBehaviour
{
	protected Transform m_transform = null;
	protected CarPhysics m_carPhysics = null;

	protected virtual void Awake()
	{
		m_transform = transform;
	}

	// The car is found here, as a powerup on its own object is put under the car after it wakes.
	protected virtual void Start()
	{
		m_carPhysics = GetComponentInParent<CarPhysics>();
		string sEnabled = ZalnoviaAnalytics.GetABTestAttributeString(GetABTestNameString() + ".Enabled", "true", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		if (sEnabled == "false")
		{
			enabled = false;
		}
	}

	void Update()
	{
		if (m_carPhysics != null && m_carPhysics.IsAlive)
		{
			DoUpdate();
		}
	}

	protected virtual string GetABTestNameString()
	{
		return GetType().Name;
	}

	// Keeps a powerup that sits on its own object with the car.
	protected virtual void DoUpdate()
	{
		if (m_transform != m_carPhysics.transform)
		{
			m_transform.position = m_carPhysics.transform.position;
		}
	}

	// Takes over the state of the same powerup on the vehicle the player is leaving.
	public virtual void TransferFrom(CarPowerupPassive otherPowerup)
	{
		enabled = otherPowerup.enabled;
	}
}
