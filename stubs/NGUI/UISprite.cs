// Stand-in for the NGUI user-interface library: UISprite, a widget showing a named sprite of an
// atlas, filled to a fraction (fillAmount 0..1). The name and fill are kept; nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
	public string m_sSpriteName = "";
	public float m_fFillAmount = 1f;

	public string spriteName { get { return m_sSpriteName; } set { m_sSpriteName = value; MarkAsChanged(); } }
	public float fillAmount { get { return m_fFillAmount; } set { m_fFillAmount = Mathf.Clamp01(value); MarkAsChanged(); } }
}
