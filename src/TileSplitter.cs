/*
 * Merges a part of a tile into the tile currently loading, or destroys itself if no tile is
 * loading.
 */
using UnityEngine;

public class TileSplitter : MonoBehaviour
{
	public int		m_nIndex = -1;

	[ContextMenu("Count children")]
	public void CountChildren()
	{
		Transform[] children = GetComponentsInChildren<Transform>(true);
		Debug.Log("Children: " + children.Length);
	}

	// Called when this object is added to the scene, with any luck after the managers have been created
	public void AddedToScene()
	{
		TrackTile loadingTile = TileSet.LoadingTile;
		if (loadingTile != null)
		{
			// m_nIndex, -1 unless set on the object, is passed as the part index.
			loadingTile.MergePartial(this, m_nIndex);
		}

		// If there is no loading tile then we're in the wrong place at the wrong time so we die
		else
		{
			Destroy(gameObject);
		}
	}
}
