/*
 * Component holding one flag, m_bAddedToRandomiser, which starts false.
 */
using UnityEngine;

public class TileInfo : MonoBehaviour
{
	public bool m_bAddedToRandomiser = false;
}
