using UnityEngine;

// This script dynamically adjusts the extent of a camera field of view 
// based on the current camera aspect ratio. For large aspect ratios
// we widen the FOV making the view frustum cover more of the game play space.
// The effect is that we see more of the background which discourages the 
// player from making the game window abnormally thin/small.

public class UICameraController : MonoBehaviour
{
	
	Camera m_camera = null;
	float m_fWidth;
	float m_fHeight;
	public float m_fDefaultFOV = 60.0f;
	float m_fFudgeFactor = 0.8f;

	void Start()
	{
		m_fWidth = Screen.width;
		m_fHeight = Screen.height;
		
		// adjust fov based on screen ratio
		float fNewFOV = m_fDefaultFOV;
		float tmp = m_fHeight / m_fWidth;
		
		// normal is 1.5 so convert it to 0.0
		// scale fudge factor
		// add base 1.0
		float tmp2 = tmp / 1.5f;
		if ( tmp2 > 1.0f )
		{
			tmp2 = tmp2 - 1.0f;
			tmp2 *= m_fFudgeFactor;
			tmp2 = tmp2 + 1.0f;
			fNewFOV *= tmp2;
		}
		m_camera = GetComponent<Camera>();
		if( m_camera )
		{
			m_camera.fieldOfView = fNewFOV;
		}
	}
}
