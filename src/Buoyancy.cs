/*
 * Keeps a rigidbody (a boat) afloat: below the water height it is pushed up against gravity, more
 * the deeper it sits, and its vertical motion is damped so it settles at the surface.
 */
using UnityEngine;

public class Buoyancy : MonoBehaviour
{
	public float m_fWaterHeight = 0.0f;
	public float m_fFloatHeight = 0.0f;		// height above the object's origin that should sit at the surface
	public float m_fBuoyancyPerMetre = 2.0f;
	public float m_fVerticalDamping = 2.0f;

	void FixedUpdate()
	{
		Rigidbody body = rigidbody;
		if (body == null || body.isKinematic)
		{
			return;
		}

		float fDepth = m_fWaterHeight - (body.position.y + m_fFloatHeight);
		if (fDepth > 0.0f)
		{
			float fLift = -Physics.gravity.y * (1.0f + fDepth * m_fBuoyancyPerMetre) - body.velocity.y * m_fVerticalDamping;
			body.AddForce(Vector3.up * fLift * body.mass);
		}
	}
}
