/*
 * Holds a spawn point's land flag and a settable pick time, which resets to -1 whenever the
 * component is disabled.
 */
using UnityEngine;

public class AttackAISpawnPoint : MonoBehaviour {
	
	float m_fNextPickTime;
	
	public bool m_isOnLand = true;
	public bool IsOnLand
	{
		get { return m_isOnLand; }
	}
	
	public float NextPickTime
	{
		get { return m_fNextPickTime; }
		set { m_fNextPickTime = value; }
	}
	
	void OnDisable()
	{
		m_fNextPickTime = -1f;
	}
}
