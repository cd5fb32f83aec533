/*
 * Shakes a transform's local position (e.g. the camera's) by a random offset up to an amount per
 * axis, fading out over the given time, then puts it back where it was.
 */
using UnityEngine;

public class SimpleShakePosition : MonoBehaviour
{
	Vector3 m_vAmount;
	Vector3 m_vRestPosition;
	float m_fDuration;
	float m_fTimeLeft;

	public void Shake(Vector3 vAmount, float fDuration)
	{
		if (!Shaking)
		{
			m_vRestPosition = transform.localPosition;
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
			transform.localPosition = m_vRestPosition;
			return;
		}

		float fFade = m_fTimeLeft / m_fDuration;
		Vector3 vOffset = new Vector3(Random.Range(-1.0f, 1.0f) * m_vAmount.x, Random.Range(-1.0f, 1.0f) * m_vAmount.y, Random.Range(-1.0f, 1.0f) * m_vAmount.z);
		transform.localPosition = m_vRestPosition + vOffset * fFade;
	}

	public bool Shaking
	{
		get { return m_fTimeLeft > 0.0f; }
	}
}
