/*
 * Holds the state every road AI object shares: its tile, its exit anchor type (k_eNone means not
 * an exit) and its index.
 */
using UnityEngine;

public class RoadAIObject : MonoBehaviour
{
    public TrackTile m_tile;

    public TrackTile.EAnchorType m_exitType = TrackTile.EAnchorType.k_eNone;
    /// <summary>
    /// Junction routing uses this as the key into m_nJunctionRouteIndex; -1 means no route.
    /// </summary>
    public int m_nIndex = -1;
	
    public bool IsExit
    {
        get
        {
            return !(m_exitType == TrackTile.EAnchorType.k_eNone);
        }
    }

    public TrackTile.EAnchorType ExitType
    {
        get
        {
            return m_exitType;
        }
    }

    public TrackTile Tile
    {
        get
        {
            return m_tile;
        }
        set
        {
            m_tile = value;
        }
    }

    public int Index
    {
        get
        {
            return m_nIndex;
        }
    }
}
