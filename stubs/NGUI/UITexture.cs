// Stand-in for the NGUI user-interface library: UITexture, a widget showing a whole texture.
using UnityEngine;

public class UITexture : UIWidget
{
	public Texture m_mainTexture;

	public Texture mainTexture { get { return m_mainTexture; } set { m_mainTexture = value; MarkAsChanged(); } }
}
