/*
 * Applies the scalar spring step to a Vector3, but limits speed along the direction to the target
 * rather than per axis.
 */
using UnityEngine;

class DampedSpringVec3 {
	Vector3 m_value, m_target, m_vel;
	float m_maxSpeed;
	float m_angFreq, m_dampRatio;

	public DampedSpringVec3(Vector3 initVal, Vector3 target, float angFreq, Vector3 initVel, float maxSpeed = Mathf.Infinity, float dampRatio = 1) {
		m_value = initVal;
		m_target = target;
		m_vel = initVel;
		m_maxSpeed = maxSpeed;
		m_angFreq = angFreq;
		m_dampRatio = dampRatio;
	}

	public Vector3 Value {
		set { m_value = value; }
		get { return m_value; }
	}

	public Vector3 Target {
		set { m_target = value; }
		get { return m_target; }
	}

	public Vector3 Velocity {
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

	public Vector3 Update(float dt) {
		Vector3 target = m_target - m_value;
		Vector3 dir = target.normalized;
		float vel_dir = Vector3.Dot(m_vel, dir);
		Vector3 acce = m_angFreq * m_angFreq * target - 2f * m_angFreq * m_dampRatio * m_vel;
		m_vel += acce * dt;
		if (m_maxSpeed > 0) {
			// The direction is taken from the offset before this step. When value equals target,
			// the normalized direction is zero, so no limit applies.
			vel_dir = Vector3.Dot(m_vel, dir);
			// The whole velocity is scaled so that its along-target component equals maxSpeed; for
			// example, a component of 10 with maxSpeed 4 scales by 0.4. A non-positive maxSpeed
			// skips this limit.
			if (Mathf.Abs(vel_dir) > m_maxSpeed)
				m_vel *= (m_maxSpeed / Mathf.Abs(vel_dir));
		}
		m_value += m_vel * dt;
		return m_value;
	}
}
