/*
 * On Start, disables the first UISprite found on this object or its children, if there is one, and
 * then destroys this GameObject.
 */
using UnityEngine;

public class LoadingIcon : MonoBehaviour {

	public float m_fRadius = 0.1f;
	public float m_fSlowSpeed = 5.0f;
	public float m_fFastSpeed = 10.0f;
	
	const float k_fTopDot = -0.0001f;

	UISprite[] m_Sprites;
	int m_nNumSprites;
	
	void Start()
	{
		// don't spin
	    UISprite sprite = GetComponentInChildren< UISprite >();
		if (sprite != null)
		{
			( sprite as MonoBehaviour ).enabled = false;
		}
		
		Destroy(this.gameObject);
	}
}
