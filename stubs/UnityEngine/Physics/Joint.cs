// Stand-in for the Unity engine's physics: joints. A joint holds its body at the pose it had relative to the
// connected body (or the world) when connected, and breaks when the force needed to hold it passes breakForce.
namespace UnityEngine
{
	[RequireComponent(typeof(Rigidbody))]
	public class Joint : Component
	{
		public Vector3 anchor;
		public Vector3 axis = Vector3.right;
		public float breakForce = Mathf.Infinity;
		public float breakTorque = Mathf.Infinity;

		private Rigidbody m_connectedBody;
		private bool m_bHeld, m_bBroken;
		private Vector3 m_vHeldPosition;
		private Quaternion m_qHeldRotation;

		public Rigidbody connectedBody { get { return m_connectedBody; } set { m_connectedBody = value; m_bHeld = false; } }

		// Before the bodies move: note the pose to hold, relative to the connected body's (again while not simulated).
		internal void Anchor()
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if (m_bBroken || (m_bHeld && rb != null && rb.IsSimulated)) return;
			Transform t = transform;
			Quaternion qBase = m_connectedBody != null ? m_connectedBody.rotation : Quaternion.identity;
			Vector3 vBase = m_connectedBody != null ? m_connectedBody.position : Vector3.zero;
			m_vHeldPosition = Quaternion.Inverse(qBase) * (t.position - vBase);
			m_qHeldRotation = Quaternion.Inverse(qBase) * t.rotation;
			m_bHeld = true;
		}

		// After the bodies moved: break if holding would take more than breakForce, else put the body back.
		internal void Hold(float dt)
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if (m_bBroken || !m_bHeld || rb == null || !rb.IsSimulated) return;
			Quaternion qBase = m_connectedBody != null ? m_connectedBody.rotation : Quaternion.identity;
			Vector3 vBase = m_connectedBody != null ? m_connectedBody.position : Vector3.zero;
			Vector3 vPosition = vBase + qBase * m_vHeldPosition;
			Vector3 vTarget = Vector3.zero, wTarget = Vector3.zero;
			if (m_connectedBody != null)
			{
				wTarget = m_connectedBody.angularVelocity;
				vTarget = m_connectedBody.velocity + Vector3.Cross(wTarget, vPosition - vBase);
			}
			float fForce = rb.mass * (rb.velocity - vTarget).magnitude / dt;
			if (fForce > breakForce)
			{
				m_bBroken = true;
				gameObject.SendMessage("OnJointBreak", fForce, SendMessageOptions.DontRequireReceiver);
				Object.Destroy(this);
				return;
			}
			rb.velocity = vTarget;
			rb.angularVelocity = wTarget;
			rb.position = vPosition;
			rb.rotation = qBase * m_qHeldRotation;
		}
	}

	public class FixedJoint : Joint
	{
	}

	public class HingeJoint : Joint
	{
		public JointMotor motor;
		public JointLimits limits;
		public JointSpring spring;
		public bool useMotor;
		public bool useLimits;
		public bool useSpring;
	}

	public struct JointMotor
	{
	}

	public struct JointLimits
	{
	}

	public struct JointSpring
	{
	}
}
