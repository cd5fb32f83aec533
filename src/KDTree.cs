/*
 * A 3D k-d tree over a fixed set of points, so RaceMode can find the track point nearest to each
 * racer every frame without scanning the whole path. Build sorts the point indices into a balanced
 * tree, splitting on x, y and z in turn; NearestPointTo walks it, skipping any branch whose
 * splitting plane is further away than the best point found so far.
 */
using UnityEngine;

public class KDTree
{
	private Vector3[] m_vPoints;
	/// <summary>
	/// Point indices laid out as an implicit tree: the middle of each range is the node, the
	/// halves either side are its children, split on axis depth % 3.
	/// </summary>
	private int[] m_nIndices;

	public void Build(Vector3[] vPoints)
	{
		m_vPoints = vPoints;
		m_nIndices = new int[vPoints.Length];

		for (int i = 0; i < m_nIndices.Length; i++)
			m_nIndices[i] = i;

		BuildRange(0, m_nIndices.Length, 0);
	}

	private void BuildRange(int nStart, int nEnd, int nAxis)
	{
		if (nEnd - nStart <= 1)
			return;

		// Sorting the range on this axis puts the median in the middle.
		System.Array.Sort(m_nIndices, nStart, nEnd - nStart, new AxisComparer(m_vPoints, nAxis));

		int nMid = (nStart + nEnd) / 2;
		BuildRange(nStart, nMid, (nAxis + 1) % 3);
		BuildRange(nMid + 1, nEnd, (nAxis + 1) % 3);
	}

	/// <summary>
	/// Returns the index of the point nearest to vPos, or -1 if none is nearer than the squared
	/// distance passed in fNearestDSq (pass infinity to search everything); fNearestDSq comes back
	/// as the squared distance to the point returned.
	/// </summary>
	public int NearestPointTo(Vector3 vPos, ref float fNearestDSq)
	{
		int nNearest = -1;
		Search(vPos, 0, m_nIndices.Length, 0, ref nNearest, ref fNearestDSq);
		return nNearest;
	}

	private void Search(Vector3 vPos, int nStart, int nEnd, int nAxis, ref int nNearest, ref float fNearestDSq)
	{
		if (nStart >= nEnd)
			return;

		int nMid = (nStart + nEnd) / 2;
		int nIndex = m_nIndices[nMid];
		Vector3 vPoint = m_vPoints[nIndex];

		float fDSq = (vPoint - vPos).sqrMagnitude;
		if (fDSq < fNearestDSq)
		{
			fNearestDSq = fDSq;
			nNearest = nIndex;
		}

		// The side of the plane holding vPos is searched first; the other side only if the plane
		// is nearer than the best distance so far.
		float fPlaneDist = Axis(vPos, nAxis) - Axis(vPoint, nAxis);
		int nNextAxis = (nAxis + 1) % 3;

		if (fPlaneDist < 0f)
		{
			Search(vPos, nStart, nMid, nNextAxis, ref nNearest, ref fNearestDSq);
			if (fPlaneDist * fPlaneDist < fNearestDSq)
				Search(vPos, nMid + 1, nEnd, nNextAxis, ref nNearest, ref fNearestDSq);
		}
		else
		{
			Search(vPos, nMid + 1, nEnd, nNextAxis, ref nNearest, ref fNearestDSq);
			if (fPlaneDist * fPlaneDist < fNearestDSq)
				Search(vPos, nStart, nMid, nNextAxis, ref nNearest, ref fNearestDSq);
		}
	}

	private static float Axis(Vector3 v, int nAxis)
	{
		return (nAxis == 0) ? v.x : ((nAxis == 1) ? v.y : v.z);
	}

	private class AxisComparer : System.Collections.Generic.IComparer<int>
	{
		private Vector3[] m_vPoints;
		private int m_nAxis;

		public AxisComparer(Vector3[] vPoints, int nAxis)
		{
			m_vPoints = vPoints;
			m_nAxis = nAxis;
		}

		public int Compare(int a, int b)
		{
			return Axis(m_vPoints[a], m_nAxis).CompareTo(Axis(m_vPoints[b], m_nAxis));
		}
	}
}
