/*
 * Hands wheels' skid mark points to the skid marks of the track tile they are laid on, giving the
 * current tile a Skidmarks child (on the skid marks layer) the first time one is laid there.
 */
using UnityEngine;

public class SkidmarksManager : MonoBehaviour
{
	private static SkidmarksManager g_instance = null;

	TileRandomiser m_tileRandomiser;

	public static SkidmarksManager Get
	{
		get { return g_instance; }
	}

	public static bool IsValid
	{
		get { return (g_instance != null); }
	}

	void Awake()
	{
		g_instance = this;
	}

	void OnDestroy()
	{
		if (g_instance == this)
		{
			g_instance = null;
		}
	}

	public void SetTileRandomiser(TileRandomiser tileRandomiser)
	{
		m_tileRandomiser = tileRandomiser;
	}

	// Returns the index of the laid point, or -1 when there is no tile to lay it on.
	public int AddSkidMark(Vector3 vPosition, Vector3 vNormal, float fIntensity, int nLastIndex)
	{
		TrackTile tile = (m_tileRandomiser != null) ? m_tileRandomiser.CurrentTile : null;
		if (tile == null)
		{
			return -1;
		}

		if (tile.Skidmarks == null)
		{
			GameObject marksObject = new GameObject("Skidmarks");
			marksObject.layer = CollisionLayers.k_nSkidmarks;
			marksObject.transform.parent = tile.transform;
			tile.Skidmarks = marksObject.AddComponent<Skidmarks>();
			nLastIndex = -1;
		}
		return tile.Skidmarks.AddSkidMark(vPosition, vNormal, fIntensity, nLastIndex);
	}
}
