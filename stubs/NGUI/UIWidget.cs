// Stand-in for the NGUI user-interface library: UIWidget, the base of every drawn element. It keeps
// colour, alpha and size (pivoted at its centre) so the screen can be read back; nothing is rendered.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color m_color = Color.white;

	UIPanel m_panel;
	bool m_bChanged = true;

	public Color color { get { return m_color; } set { m_color = value; MarkAsChanged(); } }
	public float alpha { get { return m_color.a; } set { Color c = m_color; c.a = value; color = c; } }
	public Transform cachedTransform { get { return transform; } }

	// Size in the widget's own units; the transform's scale turns it into pixels.
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// Offset from the pivot (the centre) to the widget's top-left corner, in relative units (x right, y up).
	public Vector2 pivotOffset { get { return new Vector2(-0.5f, 0.5f); } }

	public UIPanel panel
	{
		get
		{
			if (m_panel == null)
			{
				m_panel = NGUITools.FindInParents<UIPanel>(gameObject);
			}
			return m_panel;
		}
	}

	public void MarkAsChangedLite()
	{
		m_bChanged = true;
	}

	public virtual void MarkAsChanged()
	{
		m_bChanged = true;
		if (panel != null)
		{
			panel.WidgetChanged(this);
		}
	}

	// Snaps the widget to whole pixels.
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
		Vector3 s = t.localScale;
		t.localScale = new Vector3(Mathf.Max(1f, Mathf.Round(s.x)), Mathf.Max(1f, Mathf.Round(s.y)), 1f);
	}
}
