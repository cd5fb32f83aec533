using UnityEngine;

/// <summary>
/// This class exists to get tiles into memory early.
/// One such instance exists, you just need to set tiles to be in it's array.
/// </summary>
public class TilePreload : MonoBehaviour
{
    #region Static
    private static TilePreload ms_instance = null;
    public static TilePreload Get { get { return ms_instance; } }
    #endregion

    private TileSet[] m_tileSets;


    /// <summary>
    /// Set this to the tile(s) you want to load into memory.
    /// </summary>
    public TileSet[] TileSets
    { 
        get { return m_tileSets; }
        set { m_tileSets = value; } 
    }

    #region Unity functions
    private void Awake()
    {
        ms_instance = this;
    }

    private void OnDestroy()
    {
        ms_instance = null;
    }
    #endregion   
}
