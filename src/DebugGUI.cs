using UnityEngine;

public class DebugGUI : MonoBehaviour
{
	// FPS
	private float m_fFPS = 15f;
	
	// Logs a frames/second value.
	//
	// It calculates frames/second over each updateInterval,
	// so the display does not keep changing wildly.
	//
	// It is also fairly accurate at very low FPS counts (<10).
	// We do this not by simply counting frames per interval, but
	// by accumulating FPS for each frame. This way we end up with
	// correct overall FPS even if the interval renders something like
	// 5.5 frames.
	
	private float m_fAccum = 0f; // FPS accumulated over the interval
	private int m_nFrames = 0; // Frames drawn over the interval
	private float m_fTimeleft; // Left time for current interval
	private double m_dLastSample = 0;
	private int m_nGotIntervals;
	
	public float m_fUpdateInterval = 1f;
	
	void Awake()
	{
		// If we're not building the debug build, or if debug GUI is off, disable the script
		if (Debug.isDebugBuild == false || ZalnoviaSingleton<GameManager>.Get.IsDebugGUIOn == false)
		{
			enabled = false;
		}
	}
	
	void LateUpdate()
	{
		m_nFrames++;
		double dTime = Time.realtimeSinceStartup;
		float fDeltaSample = (float)(dTime - m_dLastSample);
		m_dLastSample = dTime;
		m_fTimeleft -= fDeltaSample;
		
		m_fAccum += 1f/fDeltaSample;
		
		// Interval ended - update FPS value and start new interval
		if (m_fTimeleft <= 0f)
		{
			m_fFPS = m_fAccum/m_nFrames;
			m_fTimeleft = m_fUpdateInterval;
			m_fAccum = 0f;
			m_nFrames = 0;
			m_nGotIntervals++;
		}

		Debug.Log("FPS: " + m_fFPS);
	}
}
