/*
 * Swaps a vehicle part's mesh to the damaged mesh for the side it was hit on, and back to its
 * original mesh when the vehicle is restored. The hit direction is the collision direction in the
 * vehicle's forward and side axes.
 */
using UnityEngine;

public class MeshSwapper : MonoBehaviour
{
	public Mesh m_frontDamageMesh;
	public Mesh m_rearDamageMesh;
	public Mesh m_leftDamageMesh;
	public Mesh m_rightDamageMesh;

	MeshFilter m_meshFilter;
	Mesh m_originalMesh;

	void Awake()
	{
		m_meshFilter = GetComponent<MeshFilter>();
		if (m_meshFilter != null)
		{
			m_originalMesh = m_meshFilter.sharedMesh;
		}
	}

	public void SwapToDamageMesh(float fDirectionForward, float fDirectionSide)
	{
		Mesh damageMesh;
		if (Mathf.Abs(fDirectionForward) >= Mathf.Abs(fDirectionSide))
		{
			// Moving against the forward axis means the hit came from the front.
			damageMesh = (fDirectionForward < 0.0f) ? m_frontDamageMesh : m_rearDamageMesh;
		}
		else
		{
			damageMesh = (fDirectionSide < 0.0f) ? m_rightDamageMesh : m_leftDamageMesh;
		}

		if (m_meshFilter != null && damageMesh != null)
		{
			m_meshFilter.sharedMesh = damageMesh;
		}
	}

	public void RestoreOriginalMesh()
	{
		if (m_meshFilter != null)
		{
			m_meshFilter.sharedMesh = m_originalMesh;
		}
	}
}
