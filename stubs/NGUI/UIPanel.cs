// Stand-in for the NGUI user-interface library: UIPanel, the owner of the widgets below it, with
// an overall alpha and a clipping rectangle (centre x, y and size x, y). Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public float m_fAlpha = 1f;
	public Vector4 m_clipRange = Vector4.zero;

	List<UIWidget> m_widgets = new List<UIWidget>();

	public float alpha { get { return m_fAlpha; } set { m_fAlpha = Mathf.Clamp01(value); } }
	public Vector4 clipRange { get { return m_clipRange; } set { m_clipRange = value; } }

	public void WidgetChanged(UIWidget w)
	{
		if (!m_widgets.Contains(w))
		{
			m_widgets.Add(w);
		}
	}
}
