// Stand-in for the Unity engine's physics: a collision as seen by one of the two colliders, its contact point, and a query hit.
namespace UnityEngine
{
	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;   // from the other collider towards this one
	}

	public class Collision
	{
		public Vector3 relativeVelocity;   // the other body's velocity minus this body's
		public ContactPoint[] contacts;
		public Collider collider;           // the other collider
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}
}
