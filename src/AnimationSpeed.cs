/*
 * Each frame, applies the configured multiplier as the playback speed of the default animation
 * clip.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour
{
	public float m_fAnimationSpeed = 1;
	
	void Update () 
	{
		animation[animation.clip.name].speed = m_fAnimationSpeed;
	}
}
