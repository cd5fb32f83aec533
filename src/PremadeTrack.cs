/*
 * Keeps a premade race track as a chain of tiles, a set of AI racers, an optional track path and
 * start and finish placement, and converts it to and from comma-separated text. AddTile and
 * RemoveLast grow and shrink the chain and keep the anchor links between neighbouring tiles in
 * step. GetAvailableExits reads the open anchors of the last tile. SerialiseToString writes a
 * header line, then one line per tile, then each racer's line followed by that racer's path text,
 * then the track path. DeserialiseFromString reads the same order back, and Verify checks tile
 * indices and links against a TileSet.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using UnityEngine;
using System.Collections.Generic;


public class PremadeTrack
{
	const char k_delimiter = ',';
	
	/// <summary>
	/// m_entry and m_exit are anchor indices from -1 to 3 that also index the four m_connectedTiles
	/// slots, where -1 means no link; each m_blockers entry is saved as four floats.
	/// </summary>
	public struct Tile
	{
		public int m_tileSet;
		public int m_tile;
		public int [] m_connectedTiles;
		public int m_entry;
		public int m_exit;
		public Vector4[] m_blockers;
		public TrackTile m_tileInstance;  // This is populated at runtime as tiles are placed
	}
    
    public struct VehicleStats
    {
        public float m_fTopSpeedMPH;
        public float m_fTopSpeedAccelTime;
        public float m_fFrictionMultiplier;
        public float m_fSteeringScale;
    }

	public struct AIRacer
	{
		public string m_prefab;
		public string m_waterPrefab;
		public PointPathData m_path;
		public Color m_colour;
        public VehicleStats m_stats;
        public VehicleStats m_waterStats;
        public float m_fStartRotY;
	}
	
	/// <summary>
	/// Ordered chain whose last element is the tile new pieces attach to; it is null after the
	/// parameterless constructor, so members that read its Length need it filled first.
	/// </summary>
	public Tile[] m_tiles;
	public AIRacer[] m_racers;
	
	public PointPathData m_trackPath;
	
	public Vector3 m_startPos;
	public float m_fStartRotY;
	/// <summary>
	/// DeserialiseFromString also resets both scales to 1 before reading, so a header without scale
	/// tokens yields 1.
	/// </summary>
	public float m_fStartScaleX = 1.0f;
	
	public int m_nTrafficDensity;
	
	public Vector3 m_finishPos;
	public float m_fFinishRotY;
	public float m_fFinishScaleX = 1.0f;
	public float m_fFinishWidth;
	
	public PremadeTrack()
	{
		m_tiles = null;
		m_racers = null;
	}
	
	/// <summary>
	/// Pre-sized tiles are default structs whose arrays stay null until they are filled.
	/// </summary>
	public PremadeTrack( int numTiles )
	{
		m_tiles = new Tile[numTiles];
		m_racers = null;
	}
	
	public int NumTiles
	{
		get { return m_tiles.Length; }
	}
	
	/// <summary>
	/// Appends a tile and, when entry is not -1, links it to the current last tile. The new tile's
	/// slot at entry gets that tile's m_tile, and the previous tile's exit becomes the opposite
	/// anchor with that slot set to index; for example entry 2 sets the previous m_exit to
	/// OppositeAnchorIndex(2). Resize runs first, so the previous tile sits at Length-2 and the new
	/// one at Length-1, and entry must be -1 for the first tile.
	/// </summary>
	public void AddTile( int tileSet, int index, int entry, TrackTile tileInstance )
	{
		Array.Resize( ref m_tiles, m_tiles.Length + 1 );
		
		Tile newTile = new Tile();
		newTile.m_tileSet = tileSet;
		newTile.m_tile = index;
		newTile.m_entry = entry;
		// The exit stays open until a later AddTile links the next tile.
		newTile.m_exit = -1;
		newTile.m_connectedTiles = new int[] {-1, -1, -1, -1};
		
		// Connect the tile to the previous tile
		if( entry != -1 )
		{
			newTile.m_connectedTiles[entry] = m_tiles[m_tiles.Length-2].m_tile;

			int opposite = TrackTile.OppositeAnchorIndex( entry );
			m_tiles[m_tiles.Length-2].m_exit = opposite;
			m_tiles[m_tiles.Length-2].m_connectedTiles[opposite] = index;
		}
		
		// Store the instance
		newTile.m_tileInstance = tileInstance;
		m_tiles[m_tiles.Length-1] = newTile;
	}
	
	/// <summary>
	/// Drops the last tile and returns its instance to the caller; it needs at least one tile. The
	/// new last tile's exit slot and m_exit are reset to -1, which reopens that anchor for
	/// GetAvailableExits.
	/// </summary>
	public TrackTile RemoveLast()
	{
		TrackTile returnValue = m_tiles[m_tiles.Length-1].m_tileInstance;
		Array.Resize( ref m_tiles, m_tiles.Length - 1 );
		
		if( m_tiles.Length > 0 )
		{
			Tile lastTile = m_tiles[m_tiles.Length-1];
			lastTile.m_connectedTiles[lastTile.m_exit] = -1;
			lastTile.m_exit = -1;
			// Tile is a struct, so the edited copy must be written back for m_exit to change; the
			// slot change already reached the shared m_connectedTiles array.
			m_tiles[m_tiles.Length-1] = lastTile;
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// Gives null on an empty chain, where RemoveLast would need a tile.
	/// </summary>
	public TrackTile LastTileInstance
	{
		get 
		{
			if( m_tiles.Length == 0 )
				return null;
			else
				return m_tiles[m_tiles.Length-1].m_tileInstance;
		}
	}

	/// <summary>
	/// Returns null on an empty chain, otherwise the last tile's anchor indices 0 to 3 that are
	/// unlinked and that its m_tileInstance has. Slots {-1, 4, -1, -1} on a tile with anchors 0, 1
	/// and 3 give [0, 3]. It needs m_tileInstance set, which DeserialiseFromString does not do.
	/// </summary>
	public int[] GetAvailableExits()
	{
		if( m_tiles.Length == 0 )
			return null;
		
		// Find all unconnected and available exits on the last tile
		Tile tile = m_tiles[m_tiles.Length-1];
		List<int> available = new List<int>();
		for( int i = 0; i < tile.m_connectedTiles.Length; i++ )
		{
			if( tile.m_connectedTiles[i] == -1 && tile.m_tileInstance.HasAnchor((TrackTile.EAnchorType)i) )
				available.Add(i);
		}
		
		return available.ToArray();
	}
	
	public string SerialiseToString()
	{
		// This is only an initial capacity of 11 characters per tile, doubled less one, plus 5, so
		// 10 tiles reserve 215; the builder grows past it as needed.
		int avgTileSize = (4*2+1) + 2; // Tiles
		StringBuilder builder = new StringBuilder( m_tiles.Length * (avgTileSize * 2 - 1) + 3 + 2 );
		
		// Number of tiles, number of vehicles, start rotation, trackPath
		builder.Append( m_tiles.Length );
		builder.Append( k_delimiter );
		builder.Append( (m_racers != null ? m_racers.Length : 0) );
		builder.Append( k_delimiter );
		builder.Append( (m_trackPath != null ? 1 : 0) );
		builder.Append( k_delimiter );
		builder.Append( m_fStartRotY.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_nTrafficDensity );
		builder.Append( k_delimiter );
		builder.Append( m_startPos.x.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_startPos.z.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_finishPos.x.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_finishPos.z.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_fFinishRotY.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_fFinishWidth.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_fStartScaleX.ToString( CultureInfo.InvariantCulture ) );
		builder.Append( k_delimiter );
		builder.Append( m_fFinishScaleX.ToString( CultureInfo.InvariantCulture ) );
		builder.AppendLine();
		
		// Loop through trackpieces
		for( int i = 0; i < m_tiles.Length; i++ )
		{
			Tile tile = m_tiles[i];
			
			builder.Append( tile.m_tileSet );
			builder.Append( k_delimiter );
			builder.Append( tile.m_tile );
			builder.Append( k_delimiter );
			builder.Append( tile.m_entry );
			builder.Append( k_delimiter );
			builder.Append( tile.m_exit );
			for( int j = 0; j < tile.m_connectedTiles.Length; j++ )
			{
				builder.Append( k_delimiter );
				// The value is written as sbyte, so -1 stays -1 but values above 127 do not
				// round-trip.
				builder.Append( (sbyte)tile.m_connectedTiles[j] );
			}	

			builder.Append( k_delimiter );
			// The count tells the reader how many groups of four floats follow.
			builder.Append( tile.m_blockers.Length );
			
			for( int j = 0; j < tile.m_blockers.Length; j++ )
			{
				builder.Append( k_delimiter );
				Vector4 blocker = tile.m_blockers[j];
				builder.Append( blocker.x.ToString( CultureInfo.InvariantCulture ) );
				builder.Append( k_delimiter );
				builder.Append( blocker.y.ToString( CultureInfo.InvariantCulture ) );
				builder.Append( k_delimiter );
				builder.Append( blocker.z.ToString( CultureInfo.InvariantCulture ) );
				builder.Append( k_delimiter );
				builder.Append( blocker.w.ToString( CultureInfo.InvariantCulture ) );
			}
			
			builder.AppendLine();
		}

		// Loop through ai racers
		if( m_racers != null )
		{
			for( int i = 0; i < m_racers.Length; i++ )
			{
				// A racer line holds prefab, four stats, start rotation, RRGGBB colour, water
				// prefab and four water stats, twelve tokens, which is the count
				// DeserialiseFromString checks before reading water values. The racer's path text
				// follows directly after it.
				builder.Append( m_racers[i].m_prefab );
				builder.Append( k_delimiter );
                WriteStats( builder, m_racers[i].m_stats );
				builder.Append( k_delimiter );
                builder.Append( m_racers[i].m_fStartRotY.ToString( CultureInfo.InvariantCulture ) );
				builder.Append( k_delimiter );
				builder.Append( ColorToHex( m_racers[i].m_colour ) );
				builder.Append( k_delimiter );
				builder.Append(m_racers[i].m_waterPrefab);
				builder.Append(k_delimiter);
                WriteStats( builder, m_racers[i].m_waterStats );
				builder.AppendLine();

				string path = m_racers[i].m_path.SerialiseToString();
				builder.Append( path );
			}
		}
		
		// Now the path data

		if( m_trackPath != null )
		{
            string path = m_trackPath.SerialiseToString();
            builder.Append(path);
		}

		return builder.ToString();
	}

    /// <summary>
    /// Drops alpha and writes each channel as two hex digits, so red 255, green 10 and blue 0 give
    /// FF0A00; PadLeft adds the leading zero that ToString("X") omits for values below 16.
    /// </summary>
    private string ColorToHex(Color c)
    {
        Color32 c32 = (Color32)c;
        return c32.r.ToString("X").PadLeft(2, '0') + c32.g.ToString("X").PadLeft(2, '0') + c32.b.ToString("X").PadLeft(2, '0');
    }
	
	/// <summary>
	/// Reads the format SerialiseToString writes, replacing tiles, racers and scalar fields, and
	/// returns false on the first failed check. Any parse error, missing token or missing line
	/// throws and is caught, which also gives false. Fields set before a failure keep their new
	/// values.
	/// </summary>
	public bool DeserialiseFromString( string data )
	{
		try
		{
			StringReader reader = new StringReader(data);
			
			// Read number of tiles and number of AI
			String currentLine = reader.ReadLine();
			
			String[] valueTokens = currentLine.Split(k_delimiter);

			if( valueTokens.Length < 3 )
				return false;
			
			int numTiles = int.Parse( valueTokens[0] );
			// A track needs at least three tiles.
			if( numTiles < 3 )
				return false;
			
			int numAI = int.Parse( valueTokens[1] );
			if( numAI < 0 )
				return false;
			
			bool usePath = (int.Parse( valueTokens[2] ) == 1);
			
			m_fStartRotY = float.Parse( valueTokens[3], CultureInfo.InvariantCulture );
			
			m_nTrafficDensity = int.Parse( valueTokens[4] );
			
			m_fStartScaleX = 1.0f;
			m_fFinishScaleX = 1.0f;
			
			// A header of five or fewer tokens leaves this true, so start and finish are later
			// taken from the track path's first and last points.
			bool tracksideObjects = true;

			if( valueTokens.Length > 5 )
			{
				m_startPos.x = float.Parse( valueTokens[5], CultureInfo.InvariantCulture );
				m_startPos.z = float.Parse( valueTokens[6], CultureInfo.InvariantCulture );
				
				m_finishPos.x = float.Parse( valueTokens[7], CultureInfo.InvariantCulture );
				m_finishPos.z = float.Parse( valueTokens[8], CultureInfo.InvariantCulture );
				
				m_fFinishRotY = float.Parse( valueTokens[9], CultureInfo.InvariantCulture );
				m_fFinishWidth = float.Parse( valueTokens[10], CultureInfo.InvariantCulture );
				
				// The scale tokens are optional; without them both scales stay at 1.
				if( valueTokens.Length > 11 )
				{
					m_fStartScaleX = float.Parse( valueTokens[11], CultureInfo.InvariantCulture );
					m_fFinishScaleX = float.Parse( valueTokens[12], CultureInfo.InvariantCulture );
				}
				
				tracksideObjects = false;
			}
			
			// Read the track pieces
			m_tiles = new Tile[numTiles];
			m_racers = new AIRacer[numAI];

			// Loop through the tiles
			for( int i = 0; i < numTiles; i++ )
			{
				currentLine = reader.ReadLine();
				valueTokens = currentLine.Split(k_delimiter);

				int nextValue = 0;

				Tile tile = new Tile();
					
				tile.m_tileSet = int.Parse( valueTokens[nextValue++] );
				if( tile.m_tileSet < 0 || tile.m_tileSet >= 4 )
					return false;
				
				tile.m_tile = int.Parse( valueTokens[nextValue++] );
				if( tile.m_tile < 0 )
					return false;
				
				tile.m_entry = int.Parse( valueTokens[nextValue++] );
				if( tile.m_entry < -1 || tile.m_entry >= 4 )
					return false;
				
				tile.m_exit = int.Parse( valueTokens[nextValue++] );
				if( tile.m_exit < -1 || tile.m_exit >= 4 )
					return false;
				
				// Only the first tile may lack an entry, and only the last may lack an exit.
				if( i != 0 && tile.m_entry == -1 )
					return false;
				
				if( i != (numTiles - 1) && tile.m_exit == -1 )
					return false;
				
				tile.m_connectedTiles = new int[] {-1, -1, -1, -1};
				for( int j = 0; j < 4; j++ )
				{
					int tileIndex = int.Parse( valueTokens[nextValue++] );
					// Linked values must lie within the tile count read from the header.
					if( tileIndex < -1 || tileIndex >= numTiles )
						return false;
					
					tile.m_connectedTiles[j] = tileIndex;
				}
				
				int numBlockers = int.Parse( valueTokens[nextValue++] );
				if( numBlockers < 0 )
					return false;
				
				tile.m_blockers = new Vector4[numBlockers];
				
				for( int j = 0; j < numBlockers; j++ )
				{
					float x = float.Parse( valueTokens[nextValue++], CultureInfo.InvariantCulture );
					float y = float.Parse( valueTokens[nextValue++], CultureInfo.InvariantCulture );
					float z = float.Parse( valueTokens[nextValue++], CultureInfo.InvariantCulture );
					float w = float.Parse( valueTokens[nextValue++], CultureInfo.InvariantCulture );
					tile.m_blockers[j] = new Vector4( x, y, z, w );
				}
				
				m_tiles[i] = tile;
			}
			
			// Read the AI details
			for( int i = 0; i < numAI; i++ )
			{
				currentLine = reader.ReadLine();
				valueTokens = currentLine.Split(k_delimiter);
			
				int nextToken = 0;
				
				m_racers[i].m_prefab = valueTokens[nextToken++];

                ParseStats( ref m_racers[i].m_stats, valueTokens, ref nextToken );

                m_racers[i].m_fStartRotY = float.Parse( valueTokens[nextToken++], CultureInfo.InvariantCulture );

                // Hex RRGGBB is split back into channels with alpha fixed at 255, so FF0A00 gives
                // packed 0xFF0A00, which is red 255, green 10, blue 0.
                uint packedCol = System.Convert.ToUInt32( valueTokens[nextToken++], 16 );
				Color32 col32 = new Color32( 255, 255, 255, 255 );
                col32.r = (byte)( ( packedCol >> 16) & 255 );
                col32.g = (byte)( ( packedCol >> 8 ) & 255 );
                col32.b = (byte)( ( packedCol ) & 255 );
				m_racers[i].m_colour = col32;

				// Seven-token lines carry no water prefab or stats, which then keep their
				// defaults.
				if(valueTokens.Length == 12)
				{
					m_racers[i].m_waterPrefab = valueTokens[nextToken++];
                    ParseStats( ref m_racers[i].m_waterStats, valueTokens, ref nextToken );
				}

				// The same reader is passed on so the racer's path is read from the lines after
				// its racer line, matching the write order.
				m_racers[i].m_path = new PointPathData();
				if( !m_racers[i].m_path.DeserialiseFromReader( reader ) )
					return false;
			}
			
			// Now the path data
			if( usePath )
			{
				m_trackPath = new PointPathData();
				if( !m_trackPath.DeserialiseFromReader( reader ) )
					return false;
				
				// Header placement wins whenever the header carried it; otherwise the path's ends
				// supply start and finish, and finish rotation and width are zeroed.
				if( tracksideObjects )
				{
					m_startPos = m_trackPath.m_vPathPoints[0];
					m_finishPos = m_trackPath.m_vPathPoints[m_trackPath.m_vPathPoints.Length-1];
					m_fFinishRotY = 0.0f;
					m_fFinishWidth = 0.0f;
				}
			}
		}	
		catch( Exception )
		{
			return false;
		}
		
		return true;
	}

    /// <summary>
    /// Reads four floats in the order WriteStats writes them and advances valIndex past them, so
    /// the caller's token position stays in step.
    /// </summary>
    private void ParseStats( ref VehicleStats stats, string [] values, ref int valIndex )
    {
        stats.m_fTopSpeedMPH = float.Parse( values[valIndex++], CultureInfo.InvariantCulture );
        stats.m_fTopSpeedAccelTime = float.Parse( values[valIndex++], CultureInfo.InvariantCulture );
        stats.m_fFrictionMultiplier = float.Parse( values[valIndex++], CultureInfo.InvariantCulture );
        stats.m_fSteeringScale = float.Parse( values[valIndex++], CultureInfo.InvariantCulture );
    }

    /// <summary>
    /// Writes four floats with delimiters between them but none before or after, so callers add the
    /// surrounding delimiters.
    /// </summary>
    private void WriteStats( StringBuilder builder, VehicleStats stats )
    {
        builder.Append( stats.m_fTopSpeedMPH.ToString( CultureInfo.InvariantCulture ) );
        builder.Append( k_delimiter );
        builder.Append( stats.m_fTopSpeedAccelTime.ToString( CultureInfo.InvariantCulture ) );
        builder.Append( k_delimiter );
        builder.Append( stats.m_fFrictionMultiplier.ToString( CultureInfo.InvariantCulture ) );
        builder.Append( k_delimiter );
        builder.Append( stats.m_fSteeringScale.ToString( CultureInfo.InvariantCulture ) );
    }
	
	/// <summary>
	/// Checks every tile against the one given TileSet, ignoring m_tileSet: m_tile must index
	/// tileSet.m_tiles, and each linked slot must be an anchor that TrackTile has. It returns false
	/// on the first mismatch and true for an empty chain.
	/// </summary>
	public bool Verify(TileSet tileSet)
	{
		for( int i = 0; i < m_tiles.Length; i++ )
		{
			Tile tile = m_tiles[i];
			
			if( tile.m_tile >= tileSet.m_tiles.Length )
				return false;
			
			TrackTile trackTile = tileSet.m_tiles[tile.m_tile];
			for( int j = 0; j < 4; j++ )
			{
				if( tile.m_connectedTiles[j] != -1 && !trackTile.HasAnchor((TrackTile.EAnchorType)j) )
					return false;
			}
		}
		return true;
	}
}
