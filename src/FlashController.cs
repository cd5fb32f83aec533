/*
 * Flashes a light (a police car's roof light) by swapping its renderer between its lit material and
 * a dark one at a fixed interval. Disabled, the light stays dark.
 */
using UnityEngine;

public class FlashController : MonoBehaviour
{
	public float m_fFlashInterval = 0.25f;
	public Material m_darkMaterial;

	Renderer m_renderer;
	Material m_litMaterial;
	bool m_bIsEnabled = true;

	void Awake()
	{
		m_renderer = renderer;
		if (m_renderer != null)
		{
			m_litMaterial = m_renderer.sharedMaterial;
		}
	}

	void Update()
	{
		if (m_renderer == null || m_darkMaterial == null || !m_bIsEnabled)
		{
			return;
		}

		// Whatever else sets the light's material (e.g. the supercop look) becomes the lit one.
		if (m_renderer.sharedMaterial != m_darkMaterial)
		{
			m_litMaterial = m_renderer.sharedMaterial;
		}

		bool bLit = (((int)(Time.time / m_fFlashInterval)) & 1) == 0;
		m_renderer.sharedMaterial = bLit ? m_litMaterial : m_darkMaterial;
	}

	public void SetDarkMaterial(Material darkMaterial)
	{
		if (darkMaterial != null)
		{
			// Showing the old dark look now: put the lit one back, or Update would take the old dark for lit.
			if (m_renderer != null && m_darkMaterial != null && m_renderer.sharedMaterial == m_darkMaterial)
			{
				m_renderer.sharedMaterial = m_litMaterial;
			}
			m_darkMaterial = darkMaterial;
		}
	}

	public bool IsEnabled
	{
		get { return m_bIsEnabled; }
		set
		{
			m_bIsEnabled = value;
			if (m_renderer != null)
			{
				m_renderer.sharedMaterial = (!value && m_darkMaterial != null) ? m_darkMaterial : m_litMaterial;
			}
		}
	}
}
