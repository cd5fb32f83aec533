/*
 * The skid marks laid on one track tile: a fixed-size ring of mark points, each linked to the
 * point laid before it by the same wheel so that a run of points forms one strip. The oldest
 * points are reused when the ring is full; the marks go with the tile.
 */
using UnityEngine;

public class Skidmarks : MonoBehaviour
{
	public const int k_nMaxMarks = 256;

	public class MarkSection
	{
		public Vector3 m_vPosition;
		public Vector3 m_vNormal;
		public float m_fIntensity;
		public int m_nLastIndex;
	}

	MarkSection[] m_marks;
	int m_nNextIndex;
	int m_nNumMarks;

	void Awake()
	{
		m_marks = new MarkSection[k_nMaxMarks];
		for (int i = 0; i < k_nMaxMarks; ++i)
		{
			m_marks[i] = new MarkSection();
		}
	}

	// Lays a point of a strip; nLastIndex is the index returned for the wheel's previous point
	// (-1 to start a new strip). Returns this point's index.
	public int AddSkidMark(Vector3 vPosition, Vector3 vNormal, float fIntensity, int nLastIndex)
	{
		int nIndex = m_nNextIndex;
		MarkSection mark = m_marks[nIndex];
		mark.m_vPosition = vPosition + vNormal * 0.02f;
		mark.m_vNormal = vNormal;
		mark.m_fIntensity = Mathf.Clamp01(fIntensity);
		mark.m_nLastIndex = nLastIndex;

		m_nNextIndex = (m_nNextIndex + 1) % k_nMaxMarks;
		m_nNumMarks = Mathf.Min(m_nNumMarks + 1, k_nMaxMarks);

		// A strip whose previous point was just reused starts again from here.
		for (int i = 0; i < k_nMaxMarks; ++i)
		{
			if (m_marks[i].m_nLastIndex == m_nNextIndex)
			{
				m_marks[i].m_nLastIndex = -1;
			}
		}
		return nIndex;
	}
}
