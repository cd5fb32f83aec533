/*
 * Keeps an ordered list of track tiles, with the start tile at the front and each newly connected
 * tile at the back. After every change it raises TileAttached or TileDetached. Connecting links
 * roads from an existing tile through an anchor and reports the opposite anchor as the new tile's
 * entry anchor. GetClosestJunction searches every tile under one shared distance bound. The
 * component disables itself in Start, but its public methods keep working.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoadNetwork : MonoBehaviour
{
    private LinkedList<TrackTile> m_tiles = new LinkedList<TrackTile>();

    public event EventHandler<TileEventArgs> TileAttached;

    public event EventHandler<TileEventArgs> TileDetached;

    private void Awake()
    {

    }
    
    private void Start()
    {
        enabled = false;
    }

    public void SetStartTile(TrackTile tile)
    {
        // AddFirst keeps the start tile at the front even if other tiles were added earlier.
        m_tiles.AddFirst(tile);

        if (TileAttached != null)
        {
            TileAttached(this, new TileEventArgs(tile));
        }
    }
    
    public void ConnectTile(TrackTile existingTile, TrackTile newTile, TrackTile.EAnchorType anchor)
    {
        // The event reports the anchor opposite the one used on the existing tile as the new
        // tile's EntryAnchor.
        TrackTile.EAnchorType oppAnchor = TrackTile.OppositeAnchor(anchor);

        existingTile.ConnectRoads(newTile, anchor);
        m_tiles.AddLast(newTile);

        if (TileAttached != null)
        {
            TileAttached(this, new TileEventArgs(newTile, oppAnchor));
        }
    }

    public void DisconnectTile(TrackTile tile)
    {
        tile.DisconnectRoads();
        // Roads are disconnected before the tile leaves the list, and listeners are told
        // afterwards.
        m_tiles.Remove(tile);

        if (TileDetached != null)
        {
            TileDetached(this, new TileEventArgs(tile));
        }
    }

    public RoadAIJunction GetClosestJunction(Vector3 pos, float fRadius)
    {
        // A negative radius means no limit. The radius is squared to match the squared distances
        // the tiles compare.
        float fClosestSqrDist = fRadius >= 0.0f ? fRadius * fRadius : float.PositiveInfinity;

        RoadAIJunction closestJunction = null;

        foreach (TrackTile tile in m_tiles)
        {
            // The bound is passed by ref across all tiles, so a tile can tighten it for those
            // after it; the last tile to return a junction supplies the result.
            RoadAIJunction junction = tile.GetClosestJunction(pos, ref fClosestSqrDist);
            if (junction != null)
            {
                closestJunction = junction;
            }
        }

        return closestJunction;
    }

    public class TileEventArgs : EventArgs
    {
        private TrackTile m_tile;
        private TrackTile.EAnchorType m_entryAnchor;

        /// <summary>
        /// k_eNone is the entry anchor for start and detached tiles.
        /// </summary>
        public TileEventArgs(TrackTile tile, TrackTile.EAnchorType entryAnchor = TrackTile.EAnchorType.k_eNone)
        {
            m_tile = tile;
            m_entryAnchor = entryAnchor;
        }

        public TrackTile Tile { get { return m_tile; } }
        public TrackTile.EAnchorType EntryAnchor { get { return m_entryAnchor; } }
    }
}
