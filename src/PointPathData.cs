/*
 * A path as a list of points, with optional per-point metadata (a speed to drive at, a time to
 * stop for, and whether a racer swaps between land and water body there). PremadeTrack stores its
 * racing line and each AI racer's route as one, written into the track text by SerialiseToString
 * and read back, line by line from the same reader, by DeserialiseFromReader. The text is one
 * header line "numPoints,hasMetaData" followed by one line per point: "x,y,z" or, with metadata,
 * "x,y,z,speedMPH,stopTime,waterSwap".
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class PointPathData
{
	const char k_delimiter = ',';

	public struct PathPointMetaData
	{
		public float m_fSpeedMPH;	// top speed to drive at from this point on; 0 keeps the current one
		public float m_fStopTime;	// seconds a follower may take to reach this point before moving on; 0 for no limit
		public bool m_bWaterSwap;	// the racer swaps between its land and water body after this point
	}

	public Vector3[] m_vPathPoints;
	public int m_nNumPoints;
	public bool m_bHasMetaData;
	public PathPointMetaData[] m_pathPointMetaData;

	public PointPathData()
	{
		m_vPathPoints = new Vector3[0];
		m_nNumPoints = 0;
		m_bHasMetaData = false;
		m_pathPointMetaData = null;
	}

	/// <summary>
	/// Writes the header and point lines, each ending in a line break, so the caller can append
	/// further data after it.
	/// </summary>
	public string SerialiseToString()
	{
		StringBuilder builder = new StringBuilder();

		builder.Append(m_nNumPoints);
		builder.Append(k_delimiter);
		builder.Append(m_bHasMetaData ? 1 : 0);
		builder.AppendLine();

		for (int i = 0; i < m_nNumPoints; i++)
		{
			Vector3 vPoint = m_vPathPoints[i];
			builder.Append(vPoint.x.ToString(CultureInfo.InvariantCulture));
			builder.Append(k_delimiter);
			builder.Append(vPoint.y.ToString(CultureInfo.InvariantCulture));
			builder.Append(k_delimiter);
			builder.Append(vPoint.z.ToString(CultureInfo.InvariantCulture));

			if (m_bHasMetaData)
			{
				PathPointMetaData metaData = m_pathPointMetaData[i];
				builder.Append(k_delimiter);
				builder.Append(metaData.m_fSpeedMPH.ToString(CultureInfo.InvariantCulture));
				builder.Append(k_delimiter);
				builder.Append(metaData.m_fStopTime.ToString(CultureInfo.InvariantCulture));
				builder.Append(k_delimiter);
				builder.Append(metaData.m_bWaterSwap ? 1 : 0);
			}

			builder.AppendLine();
		}

		return builder.ToString();
	}

	/// <summary>
	/// Reads exactly the lines SerialiseToString wrote, leaving the reader on the line after them.
	/// Returns false on a missing line, a bad number or a point line of the wrong length.
	/// </summary>
	public bool DeserialiseFromReader(TextReader reader)
	{
		try
		{
			string[] valueTokens = reader.ReadLine().Split(k_delimiter);

			int nNumPoints = int.Parse(valueTokens[0]);
			if (nNumPoints < 0)
				return false;

			bool bHasMetaData = (valueTokens.Length > 1 && int.Parse(valueTokens[1]) == 1);
			int nNumTokens = bHasMetaData ? 6 : 3;

			Vector3[] vPoints = new Vector3[nNumPoints];
			PathPointMetaData[] metaData = bHasMetaData ? new PathPointMetaData[nNumPoints] : null;

			for (int i = 0; i < nNumPoints; i++)
			{
				valueTokens = reader.ReadLine().Split(k_delimiter);
				if (valueTokens.Length != nNumTokens)
					return false;

				vPoints[i] = new Vector3(float.Parse(valueTokens[0], CultureInfo.InvariantCulture), float.Parse(valueTokens[1], CultureInfo.InvariantCulture), float.Parse(valueTokens[2], CultureInfo.InvariantCulture));

				if (bHasMetaData)
				{
					metaData[i].m_fSpeedMPH = float.Parse(valueTokens[3], CultureInfo.InvariantCulture);
					metaData[i].m_fStopTime = float.Parse(valueTokens[4], CultureInfo.InvariantCulture);
					metaData[i].m_bWaterSwap = (int.Parse(valueTokens[5]) != 0);
				}
			}

			m_vPathPoints = vPoints;
			m_nNumPoints = nNumPoints;
			m_bHasMetaData = bHasMetaData;
			m_pathPointMetaData = metaData;
		}
		catch (Exception)
		{
			return false;
		}

		return true;
	}
}
