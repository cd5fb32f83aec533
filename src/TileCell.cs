/*
 * Trigger cell of a track tile that keeps one flag for colliders on layer 20 and one for layer 8.
 * It reports layer-20 entry and exit to its TrackTile by index.
 */
using UnityEngine;
using System;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

public class TileCell : MonoBehaviour
{
	public TrackTile m_tile;
	public int m_nIndex;

	private bool m_bActive; // car inside cell
	private bool m_bPlayer; // blocker inside cell

	private BoxCollider m_collider;

	[Conditional("CELL_DEBUG")]
	void Log(string s)
	{
		Debug.Log (s);
	}

	public bool Active
	{
		get
		{
			return m_bActive;
		}
	}

	public bool Player
	{
		get
		{
			return m_bPlayer;
		}
	}
	
	public int Index
	{
		get
		{
			return m_nIndex;
		}
	}

	void Awake ()
	{
		m_collider = collider as BoxCollider;
	}

	public void Reset()
	{
		m_bPlayer = false;
		m_bActive = false;
	}

	void OnTriggerEnter(Collider coll)
	{
		GameObject obj = coll.gameObject;

		switch(obj.layer)
		{
		case 20:
			{
				// Only the first layer-20 entry notifies the tile; later calls, including those
				// from OnTriggerStay, are ignored while the flag is set.
				if(!m_bActive)
				{
					m_bActive = true;
					m_tile.OnCellEnter(m_nIndex);
				}
			}
			break;

		case 8:
			{
				if(!m_bPlayer)
				{
					m_bPlayer = true;
				}
			}
			break;
		}
	}

	void OnTriggerExit(Collider coll)
	{
		GameObject obj = coll.gameObject;
		
		switch(obj.layer)
		{
		case 20:
			{
				// Assumes a layer-20 collider is a SphereCollider. Exit counts only when the box
				// is at least radius minus 0.5 from the sphere centre; radius 10.5 needs squared
				// distance ≥ 100.
				float r = (coll as SphereCollider).radius - 0.5f;

				float sqDist = m_collider.bounds.SqrDistance(coll.bounds.center);

				if(sqDist >= r*r)
				{
					m_bActive = false;
					m_tile.OnCellExit(m_nIndex);
				}
			}
			break;
		case 8:
			{
				m_bPlayer = false;
			}
			break;
		}
	}

	// catch the awake
	void OnTriggerStay(Collider coll)
	{
		// Runs the enter logic on every stay frame so that colliders already overlapping still get
		// counted.
		this.OnTriggerEnter(coll);
	}
}
