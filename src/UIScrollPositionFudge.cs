/*
 * Sits on a scrolling panel (a clipped UIPanel that is moved to scroll its contents) and puts it
 * back where it started: ResetFudge returns the panel to its starting place and its clipping to
 * match, so contents laid out again are seen from their start.
 */
using UnityEngine;

[AddComponentMenu("NGUI/ZalnoviaExtensions/Scroll Position Fudge")]
public class UIScrollPositionFudge : MonoBehaviour
{
	private UIPanel m_panel;
	private Vector3 m_vStartPosition;
	private Vector4 m_vStartClipRange;

	void Awake()
	{
		m_panel = GetComponent<UIPanel>();
		m_vStartPosition = transform.localPosition;
		if (m_panel != null)
		{
			m_vStartClipRange = m_panel.clipRange;
		}
	}

	public void ResetFudge()
	{
		transform.localPosition = m_vStartPosition;
		if (m_panel != null)
		{
			m_panel.clipRange = m_vStartClipRange;
		}
	}
}
