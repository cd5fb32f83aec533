/*
 * Shakes a transform's local rotation (e.g. the camera's) by random angles up to an amount (degrees) per
 * axis, fading out over the given time, then puts it back as it was.
 */
using UnityEngine;

public class SimpleShakeRotation : MonoBehaviour
{
	Vector3 m_vAmount;
	Quaternion m_qRestRotation;
	float m_fDuration;
	float m_fTimeLeft;

	public void Shake(Vector3 vAmount, float fDuration)
	{
		if (!Shaking)
		{
			m_qRestRotation = transform.localRotation;
		}
		m_vAmount = vAmount;
		m_fDuration = fDuration;
		m_fTimeLeft = fDuration;
	}

	void LateUpdate()
	{
		if (!Shaking)
		{
			return;
		}

		m_fTimeLeft -= Time.deltaTime;
		if (m_fTimeLeft <= 0.0f)
		{
			m_fTimeLeft = 0.0f;
			transform.localRotation = m_qRestRotation;
			return;
		}

		float fFade = m_fTimeLeft / m_fDuration;
		Vector3 vOffset = new Vector3(Random.Range(-1.0f, 1.0f) * m_vAmount.x, Random.Range(-1.0f, 1.0f) * m_vAmount.y, Random.Range(-1.0f, 1.0f) * m_vAmount.z);
		transform.localRotation = m_qRestRotation * Quaternion.Euler(vOffset * fFade);
	}

	public bool Shaking
	{
		get { return m_fTimeLeft > 0.0f; }
	}
}
