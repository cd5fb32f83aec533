/*
 * A wire strung between two props of a track tile (by their indices in the tile's prop list). The
 * tile keeps m_connectedProps pointing at the live props; the wire hides once either end is
 * broken and shows again when both stand.
 */
using UnityEngine;

public class TelegraphWire : MonoBehaviour
{
	public int[] m_connectedPropIndices = new int[] { -1, -1 };
	public PropDamageController[] m_connectedProps = new PropDamageController[2];

	Renderer[] m_renderers;

	void Awake()
	{
		m_renderers = GetComponentsInChildren<Renderer>();
	}

	void Update()
	{
		bool bStanding = true;
		for (int i = 0; i < 2; ++i)
		{
			if (m_connectedPropIndices[i] != -1 && (m_connectedProps[i] == null || m_connectedProps[i].Broken))
			{
				bStanding = false;
			}
		}

		for (int i = 0; i < m_renderers.Length; ++i)
		{
			m_renderers[i].enabled = bStanding;
		}
	}
}
