// Stand-in for the Unity engine's physics: the collider base (world bounds, trigger flag, attached body).
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// The collider's box in its own transform's space.
		internal abstract Bounds LocalBox();

		// World axis-aligned bounds of the local box's eight corners.
		internal virtual Bounds WorldBounds()
		{
			Bounds oLocal = LocalBox();
			Vector3 vMin = oLocal.min, vMax = oLocal.max;
			Bounds oWorld = new Bounds(transform.TransformPoint(vMin), Vector3.zero);
			for (int i = 1; i < 8; ++i)
			{
				oWorld.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? vMax.x : vMin.x, (i & 2) != 0 ? vMax.y : vMin.y, (i & 4) != 0 ? vMax.z : vMin.z)));
			}
			return oWorld;
		}

		/// <summary>
		/// Built from the transform even when the collider is disabled or its GameObject is
		/// inactive, unlike Unity, which gives an empty box then.
		/// </summary>
		public Bounds bounds { get { return WorldBounds(); } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 vPosition)
		{
			return Physics.Clamp(vPosition, WorldBounds());
		}

		internal bool IsLive { get { return this != null && enabled && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override Bounds LocalBox() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (2f * radius)); }

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

		internal float WorldRadius
		{
			get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
		}

		internal override Bounds WorldBounds() { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;   // 0 = X, 1 = Y, 2 = Z

		internal override Bounds LocalBox()
		{
			Vector3 vSize = Vector3.one * (2f * radius);
			vSize[direction] = Mathf.Max(height, 2f * radius);
			return new Bounds(center, vSize);
		}
	}
}
