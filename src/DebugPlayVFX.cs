/*
 * Spawns both particle prefabs once on wake, parenting the stun copy to this object at its origin,
 * then plays them on key presses: space moves the unparented ram copy to this object's pose and
 * plays it, and S plays the stun copy where it sits.
 */
using UnityEngine;

public class DebugPlayVFX : MonoBehaviour
{
	public GameObject 
		oParticleSystemRam;
	private ParticleSystem 
		pParticleSystemRam;
	private GameObject
		oInstanceRam;

	public GameObject 
		oParticleSystemStun;
	private ParticleSystem 
		pParticleSystemStun;
	private GameObject
		oInstanceStun;

	// Use this for initialization
	void Awake()
	{
		oInstanceRam = Instantiate( oParticleSystemRam, Vector3.zero, Quaternion.identity ) as GameObject;
		pParticleSystemRam = oInstanceRam.GetComponent<ParticleSystem>();

		oInstanceStun = Instantiate( oParticleSystemStun, Vector3.zero, Quaternion.identity ) as GameObject;
		oInstanceStun.transform.parent = transform;
		oInstanceStun.transform.localRotation = Quaternion.identity;
		oInstanceStun.transform.localPosition = new Vector3( 0f, 0f, 0f);
		pParticleSystemStun = oInstanceStun.GetComponent<ParticleSystem>();
	}

	void LateUpdate()
	{
		if ( Input.GetKeyDown( "space" ) )
		{
			oInstanceRam.transform.position = transform.position;
			oInstanceRam.transform.rotation = transform.rotation;

			// Start rotation takes radians, so the yaw plus 45 degrees is divided by degrees per
			// radian: a yaw of 45 gives about 1.571.
			pParticleSystemRam.startRotation = (oInstanceRam.transform.eulerAngles.y+45f)/57.29578f;

			pParticleSystemRam.Play();
		}

		if ( Input.GetKeyDown( "s" ) )
		{
			pParticleSystemStun.Play();
		}
	}
}
