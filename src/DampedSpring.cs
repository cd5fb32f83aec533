/*
 * Simulates a scalar pulled toward a target by a damped spring, advanced by one time step per
 * Update call. Velocity persists between calls, and the target and tuning may change between
 * steps.
 */
using UnityEngine;

class DampedSpring {
	float m_value, m_target, m_vel;
	float m_maxVel;
	float m_angFreq, m_dampRatio;

	public DampedSpring(float initVal, float target, float angFreq, float initVel = 0, float maxVel = Mathf.Infinity, float dampRatio = 1) {
		m_value = initVal;
		m_target = target;
		m_vel = initVel;
		m_maxVel = maxVel;
		m_angFreq = angFreq;
		m_dampRatio = dampRatio;
	}

	public float Value {
		set { m_value = value; }
		get { return m_value; }
	}

	public float Target {
		set { m_target = value; }
		get { return m_target; }
	}

	public float Velocity {
		get { return m_vel; }
	}

	public float AngularFrequency {
		set { m_angFreq = value; }
		get { return m_angFreq; }
	}

	public float DampingRatio {
		set { m_dampRatio = value; }
		get { return m_dampRatio; }
	}

	public float Update(float dt) {
		float target = m_target - m_value;
		// Spring acceleration is ω² times the offset minus 2ζω times velocity; the default ζ = 1
		// gives critical damping.
		float acce = m_angFreq * m_angFreq * target - 2f * m_angFreq * m_dampRatio * m_vel;
		m_vel += acce * dt;
		// Velocity is updated before position, so the position step uses the clamped new velocity.
		m_vel = Mathf.Clamp(m_vel, -m_maxVel, m_maxVel);
		m_value += m_vel * dt;
		return m_value;
	}
}
