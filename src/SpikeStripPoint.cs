/*
 * Marks where a spike strip may be placed on a track tile, and how long its strip is when fully or
 * half deployed.
 */
using UnityEngine;

public class SpikeStripPoint : MonoBehaviour
{
	public float m_fFullSpikeSize = 12.0f;
	public float m_fHalfSpikeSize = 6.0f;
}
