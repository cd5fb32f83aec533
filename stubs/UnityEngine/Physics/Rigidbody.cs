// Stand-in for the Unity engine's physics: a rigid body integrated at the fixed step (forces, gravity, drag, constraints).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public float maxAngularVelocity = 7f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		public Vector3 centerOfMass;   // in the body's space

		private Vector3 m_vVelocity, m_vAngularVelocity;
		private Vector3 m_vAccel, m_vDeltaV, m_vAngularAccel, m_vDeltaW;   // gathered until the next step
		private bool m_bMovePosition, m_bMoveRotation, m_bSleeping;
		private Vector3 m_vMovePosition;
		private Quaternion m_qMoveRotation;

		public Vector3 velocity { get { return m_vVelocity; } set { m_vVelocity = value; m_bSleeping = false; } }
		public Vector3 angularVelocity { get { return m_vAngularVelocity; } set { m_vAngularVelocity = value; m_bSleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		internal Vector3 worldCenterOfMass { get { return transform.position + transform.rotation * centerOfMass; } }
		internal bool IsSimulated { get { return !isKinematic && !m_bSleeping; } }

		public void Sleep() { m_bSleeping = true; m_vVelocity = m_vAngularVelocity = Vector3.zero; }
		internal void WakeUp() { m_bSleeping = false; }

		public void MovePosition(Vector3 vPosition) { m_vMovePosition = vPosition; m_bMovePosition = true; }
		public void MoveRotation(Quaternion qRotation) { m_qMoveRotation = qRotation; m_bMoveRotation = true; }

		public void AddForce(Vector3 vForce, ForceMode eMode = ForceMode.Force)
		{
			if (isKinematic) return;
			m_bSleeping = false;
			switch (eMode)
			{
				case ForceMode.Force: m_vAccel += vForce / mass; break;
				case ForceMode.Acceleration: m_vAccel += vForce; break;
				case ForceMode.Impulse: m_vDeltaV += vForce / mass; break;
			}
		}

		public void AddTorque(Vector3 vTorque, ForceMode eMode = ForceMode.Force)
		{
			if (isKinematic) return;
			m_bSleeping = false;
			if (eMode == ForceMode.Force || eMode == ForceMode.Impulse)
			{
				// through the inertia of the box around the body's own colliders
				Quaternion q = transform.rotation;
				// The inertia here is that of a solid box of the body's mass spanning the
				// colliders' local bounds (a 1x1x1 box with no collider), whereas Unity derives
				// the inertia tensor from the collider shapes themselves.
				Vector3 vLocal = Quaternion.Inverse(q) * vTorque, vInertia = InertiaTensor();
				vTorque = q * new Vector3(vLocal.x / vInertia.x, vLocal.y / vInertia.y, vLocal.z / vInertia.z);
			}
			if (eMode == ForceMode.Force || eMode == ForceMode.Acceleration) m_vAngularAccel += vTorque;
			else m_vDeltaW += vTorque;
		}

		public void AddForceAtPosition(Vector3 vForce, Vector3 vPosition, ForceMode eMode = ForceMode.Force)
		{
			AddForce(vForce, eMode);
			AddTorque(Vector3.Cross(vPosition - worldCenterOfMass, vForce), eMode);
		}

		// Force falls off linearly to nothing at the radius; the upwards modifier lowers the explosion centre.
		public void AddExplosionForce(float fForce, Vector3 vPosition, float fRadius, float fUpwardsModifier = 0f, ForceMode eMode = ForceMode.Force)
		{
			Vector3 vCentre = worldCenterOfMass, vDir = vCentre - (vPosition - Vector3.up * fUpwardsModifier);
			float fDistance = (vCentre - vPosition).magnitude;
			if (fRadius > 0f && fDistance > fRadius) return;
			float fScale = fRadius > 0f ? 1f - fDistance / fRadius : 1f;
			AddForce((vDir.sqrMagnitude > 0f ? vDir.normalized : Vector3.up) * (fForce * fScale), eMode);
		}

		// Diagonal inertia of a solid box of the body's mass spanning the colliders on its GameObject.
		private Vector3 InertiaTensor()
		{
			Vector3 s = Vector3.one;
			Collider[] oColliders = GetComponents<Collider>();
			if (oColliders.Length > 0)
			{
				Bounds b = oColliders[0].LocalBox();
				for (int i = 1; i < oColliders.Length; ++i) b.Encapsulate(oColliders[i].LocalBox());
				s = Vector3.Max(b.size, Vector3.one * 0.01f);
			}
			float k = mass / 12f;
			return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
		}

		// One fixed step: pending moves, then velocity from forces, gravity and drag, then the pose.
		internal void Step(float dt)
		{
			if (m_bMovePosition) transform.position = m_vMovePosition;
			if (m_bMoveRotation) transform.rotation = m_qMoveRotation;
			m_bMovePosition = m_bMoveRotation = false;
			if (IsSimulated)
			{
				Vector3 v = m_vVelocity + m_vAccel * dt + m_vDeltaV, w = m_vAngularVelocity + m_vAngularAccel * dt + m_vDeltaW;
				if (useGravity) v += Physics.gravity * dt;
				v *= 1f / (1f + drag * dt);
				w *= 1f / (1f + angularDrag * dt);
				if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
				RigidbodyConstraints c = constraints;
				m_vVelocity = new Vector3(Free(c, RigidbodyConstraints.FreezePositionX, v.x), Free(c, RigidbodyConstraints.FreezePositionY, v.y), Free(c, RigidbodyConstraints.FreezePositionZ, v.z));
				m_vAngularVelocity = new Vector3(Free(c, RigidbodyConstraints.FreezeRotationX, w.x), Free(c, RigidbodyConstraints.FreezeRotationY, w.y), Free(c, RigidbodyConstraints.FreezeRotationZ, w.z));
				transform.position += m_vVelocity * dt;
				float fAngle = m_vAngularVelocity.magnitude * dt * Mathf.Rad2Deg;
				if (fAngle > 0f) transform.rotation = Quaternion.AngleAxis(fAngle, m_vAngularVelocity.normalized) * transform.rotation;
			}
			m_vAccel = m_vDeltaV = m_vAngularAccel = m_vDeltaW = Vector3.zero;
		}

		private static float Free(RigidbodyConstraints c, RigidbodyConstraints eFreeze, float f)
		{
			return (c & eFreeze) != 0 ? 0f : f;
		}
	}
}
