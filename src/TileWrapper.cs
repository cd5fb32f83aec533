/*
 * Loads each splitter's scene of the tile additively, one after another, while the tile is
 * published as TileSet.LoadingTile, then tells the tile it was added and destroys this wrapper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TileWrapper : MonoBehaviour
{
	public TrackTile m_tile;
	public int m_nIndex = 0;	

	// Use this for initialization
	void Awake ()
	{
		TileSet.LoadingTile = m_tile;		
		StartCoroutine (LoadTileParts ());
	}

	IEnumerator LoadTileParts ()
	{
		TileSplitter[] splitters = m_tile.m_splitters;
		for( int i = 0; i < splitters.Length; i++ )
		{
			// Stops when the level is gone or exiting, skipping OnLoadComplete.
			if(!LevelManager.IsValid || LevelManager.State == LevelManager.ELevelState.k_eExit)
			{
				yield break;
			}

			// Example: TileSetID "A", index 3, part 1 gives "A03_01".
			string sceneName = m_tile.TileSetID + m_nIndex.ToString("D2") + "_" + i.ToString("D2");
			AsyncOperation asyncLoad = Application.LoadLevelAdditiveAsync(sceneName);
			yield return asyncLoad;
		}
		
		OnLoadComplete();
	}
	
	void OnLoadComplete ()
	{
		TileSet.LoadingTile = null;
		m_tile.AddedToScene();
		Destroy(this.gameObject);
		
	}

	void OnDestroy ()
	{
		// Clears the mark when destroyed before loading finishes.
		TileSet.LoadingTile = null;
	}
}
