// Stand-in for the Unity engine's physics: the fixed-step simulation (bodies, joints, trigger and collision
// messages from overlapping world bounds, no contact solving) and the queries against enabled colliders.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// An unordered pair of colliders, compared by reference.
		private struct Pair : System.IEquatable<Pair>
		{
			public Collider a, b;
			public Pair(Collider c1, Collider c2) { a = c1; b = c2; }
			public bool Equals(Pair o) { return ((object)a == o.a && (object)b == o.b) || ((object)a == o.b && (object)b == o.a); }
			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
		}

		private static HashSet<Pair> s_ignored = new HashSet<Pair>();
		private static Dictionary<Pair, bool> s_touching = new Dictionary<Pair, bool>();   // value: is a trigger pair

		internal static void ResetState()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			s_ignored.Clear();
			s_touching.Clear();
		}

		public static void IgnoreCollision(Collider c1, Collider c2, bool bIgnore = true)
		{
			if (bIgnore) s_ignored.Add(new Pair(c1, c2));
			else s_ignored.Remove(new Pair(c1, c2));
		}

		// ---- queries (triggers included, as Unity's default) ----

		public static bool Linecast(Vector3 vStart, Vector3 vEnd, int nLayerMask)
		{
			RaycastHit hit;
			return Linecast(vStart, vEnd, out hit, nLayerMask);
		}

		// The nearest collider crossing the segment; colliders holding the start are not hit.
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, out RaycastHit hitInfo, int nLayerMask)
		{
			hitInfo = new RaycastHit();
			float fLength = (vEnd - vStart).magnitude;
			if (fLength <= 0f) return false;
			Vector3 vDir = (vEnd - vStart) / fLength, vNormal;
			foreach (Collider c in LiveColliders(nLayerMask))
			{
				float t = Cast(c, vStart, vDir, fLength, 0f, Vector3.zero, out vNormal);
				if (t >= 0f && t != float.PositiveInfinity && (hitInfo.collider == null || t < hitInfo.distance))
				{
					hitInfo = new RaycastHit { point = vStart + vDir * t, normal = vNormal, distance = t, collider = c };
				}
			}
			return hitInfo.collider != null;
		}

		// The capsule is swept as its axis-aligned box; colliders it starts in are hit at distance 0.
		public static RaycastHit[] CapsuleCastAll(Vector3 vPoint1, Vector3 vPoint2, float fRadius, Vector3 vDirection, float fDistance, int nLayerMask)
		{
			List<RaycastHit> oHits = new List<RaycastHit>();
			Vector3 vOrigin = (vPoint1 + vPoint2) * 0.5f, vHalf = Abs(vPoint2 - vPoint1) * 0.5f + Vector3.one * fRadius, vDir = vDirection.normalized, vNormal;
			foreach (Collider c in LiveColliders(nLayerMask))
			{
				float t = Cast(c, vOrigin, vDir, fDistance, 0f, vHalf, out vNormal);
				if (t != float.PositiveInfinity)
				{
					t = Mathf.Max(t, 0f);
					oHits.Add(new RaycastHit { point = Clamp(vOrigin + vDir * t, c.WorldBounds()), normal = vNormal, distance = t, collider = c });
				}
			}
			return oHits.ToArray();
		}

		public static bool CheckSphere(Vector3 vPosition, float fRadius, int nLayerMask)
		{
			return CheckCapsule(vPosition, vPosition, fRadius, nLayerMask);
		}

		// A sphere swept from one end to the other touches a collider.
		public static bool CheckCapsule(Vector3 vStart, Vector3 vEnd, float fRadius, int nLayerMask)
		{
			float fLength = (vEnd - vStart).magnitude;
			Vector3 vDir = fLength > 0f ? (vEnd - vStart) / fLength : Vector3.up, vNormal;
			foreach (Collider c in LiveColliders(nLayerMask))
			{
				if (Cast(c, vStart, vDir, fLength, fRadius, Vector3.zero, out vNormal) != float.PositiveInfinity) return true;
			}
			return false;
		}

		private static List<Collider> LiveColliders(int nLayerMask)
		{
			List<Collider> oLive = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (c.IsLive && (nLayerMask & (1 << c.gameObject.layer)) != 0) oLive.Add(c);
			}
			return oLive;
		}

		// Distance along the unit direction at which a sphere of radius fRadius, or a box of half size vHalf,
		// first touches the collider: -1 when it starts inside, +infinity when it misses within fMax.
		private static float Cast(Collider c, Vector3 vOrigin, Vector3 vDir, float fMax, float fRadius, Vector3 vHalf, out Vector3 vNormal)
		{
			vNormal = -vDir;
			SphereCollider s = c as SphereCollider;
			if (s != null && vHalf == Vector3.zero)
			{
				Vector3 vToOrigin = vOrigin - s.WorldCenter;
				float r = s.WorldRadius + fRadius, b = Vector3.Dot(vToOrigin, vDir), cc = vToOrigin.sqrMagnitude - r * r;
				if (cc <= 0f) return -1f;
				float fDisc = b * b - cc;
				if (fDisc < 0f) return float.PositiveInfinity;
				float t = -b - Mathf.Sqrt(fDisc);
				if (t < 0f || t > fMax) return float.PositiveInfinity;
				vNormal = (vToOrigin + vDir * t).normalized;
				return t;
			}
			Bounds oBox = c.WorldBounds();
			oBox.extents += vHalf + Vector3.one * fRadius;
			float fEnter = float.NegativeInfinity, fExit = float.PositiveInfinity;
			for (int i = 0; i < 3; ++i)
			{
				if (Mathf.Abs(vDir[i]) < 1e-8f)
				{
					if (vOrigin[i] < oBox.min[i] || vOrigin[i] > oBox.max[i]) return float.PositiveInfinity;
					continue;
				}
				float t1 = (oBox.min[i] - vOrigin[i]) / vDir[i], t2 = (oBox.max[i] - vOrigin[i]) / vDir[i];
				if (t1 > t2) { float f = t1; t1 = t2; t2 = f; }
				if (t1 > fEnter)
				{
					fEnter = t1;
					vNormal = Vector3.zero;
					vNormal[i] = vDir[i] > 0f ? -1f : 1f;
				}
				fExit = Mathf.Min(fExit, t2);
			}
			if (fEnter > fExit || fExit < 0f || fEnter > fMax) return float.PositiveInfinity;
			if (fEnter < 0f) { vNormal = -vDir; return -1f; }
			return fEnter;
		}

		internal static Vector3 Clamp(Vector3 v, Bounds b)
		{
			return Vector3.Max(b.min, Vector3.Min(b.max, v));
		}

		private static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

		// ---- simulation, called by the player loop after each round of FixedUpdate ----

		internal static void Simulate(float dt)
		{
			Object[] oJoints = Object.FindObjectsOfType(typeof(Joint));
			foreach (Object o in oJoints) ((Joint)o).Anchor();
			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody))) ((Rigidbody)o).Step(dt);
			foreach (Object o in oJoints) ((Joint)o).Hold(dt);
			SendContacts();
		}

		// Overlapping world bounds of live colliders make the touching pairs: trigger pairs need a body on one
		// side, collision pairs a non-kinematic body on one side, as Unity's; then Enter/Stay/Exit go out.
		private static void SendContacts()
		{
			List<Collider> oLive = LiveColliders(~0);
			int n = oLive.Count;
			Bounds[] oBounds = new Bounds[n];
			Rigidbody[] oBodies = new Rigidbody[n];
			int[] nOrder = new int[n];
			for (int i = 0; i < n; ++i)
			{
				oBounds[i] = oLive[i].WorldBounds();
				oBodies[i] = oLive[i].attachedRigidbody;
				nOrder[i] = i;
			}
			System.Array.Sort(nOrder, (i, j) => oBounds[i].min.x != oBounds[j].min.x ? oBounds[i].min.x.CompareTo(oBounds[j].min.x) : i.CompareTo(j));
			Dictionary<Pair, bool> oTouching = new Dictionary<Pair, bool>();
			for (int k = 0; k < n; ++k)
			{
				int i = nOrder[k];
				for (int m = k + 1; m < n && oBounds[nOrder[m]].min.x <= oBounds[i].max.x; ++m)
				{
					int j = nOrder[m];
					Collider ci = oLive[i], cj = oLive[j];
					Rigidbody ri = oBodies[i], rj = oBodies[j];
					if ((ri != null && (object)ri == rj) || (object)ci.gameObject == cj.gameObject) continue;
					if ((ri != null && !ri.detectCollisions) || (rj != null && !rj.detectCollisions)) continue;
					bool bTrigger = ci.isTrigger || cj.isTrigger;
					if (bTrigger ? (ri == null && rj == null) : ((ri == null || ri.isKinematic) && (rj == null || rj.isKinematic))) continue;
					if (!oBounds[i].Intersects(oBounds[j]) || !SphereTouches(ci, oBounds[j]) || !SphereTouches(cj, oBounds[i])) continue;
					if (s_ignored.Contains(new Pair(ci, cj))) continue;
					oTouching[new Pair(ci, cj)] = bTrigger;
				}
			}
			Dictionary<Pair, bool> oBefore = s_touching;
			s_touching = oTouching;
			foreach (KeyValuePair<Pair, bool> kv in oTouching) Send(kv.Key, kv.Value, oBefore.ContainsKey(kv.Key) ? "Stay" : "Enter");
			foreach (KeyValuePair<Pair, bool> kv in oBefore)
			{
				if (!oTouching.ContainsKey(kv.Key) && kv.Key.a.IsLive && kv.Key.b.IsLive) Send(kv.Key, kv.Value, "Exit");
			}
		}

		// A sphere collider touches a box only when the box's nearest point is within its radius.
		private static bool SphereTouches(Collider c, Bounds oOther)
		{
			SphereCollider s = c as SphereCollider;
			if (s == null) return true;
			Vector3 vCentre = s.WorldCenter;
			float r = s.WorldRadius;
			return (Clamp(vCentre, oOther) - vCentre).sqrMagnitude <= r * r;
		}

		private static void Send(Pair p, bool bTrigger, string sPhase)
		{
			if (p.a == null || p.b == null) return;
			if (bTrigger)
			{
				SendTo(p.a, "OnTrigger" + sPhase, p.b);
				SendTo(p.b, "OnTrigger" + sPhase, p.a);
				return;
			}
			Collision oToA = MakeCollision(p.a, p.b), oToB = MakeCollision(p.b, p.a);
			if (sPhase == "Enter")
			{
				Blow(p.a, oToA);
				Blow(p.b, oToB);
			}
			SendTo(p.a, "OnCollision" + sPhase, oToA);
			SendTo(p.b, "OnCollision" + sPhase, oToB);
		}

		// To the collider's GameObject, and to its body's GameObject when that is another one.
		private static void SendTo(Collider c, string sMessage, object oArg)
		{
			GameObject go = c.gameObject;
			go.SendMessage(sMessage, oArg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = c.attachedRigidbody;
			if (rb != null && (object)rb.gameObject != go) rb.gameObject.SendMessage(sMessage, oArg, SendMessageOptions.DontRequireReceiver);
		}

		// The collision seen by c: the other's velocity relative to c's, one contact at the centre of the overlap
		// with its normal along the axis of least overlap, pointing from the other towards c.
		private static Collision MakeCollision(Collider c, Collider oOther)
		{
			Bounds b = c.WorldBounds(), o = oOther.WorldBounds();
			Vector3 vMin = Vector3.Max(b.min, o.min), vMax = Vector3.Min(b.max, o.max), vOverlap = vMax - vMin, vNormal = Vector3.zero;
			int nAxis = vOverlap.x <= vOverlap.y && vOverlap.x <= vOverlap.z ? 0 : (vOverlap.y <= vOverlap.z ? 1 : 2);
			vNormal[nAxis] = b.center[nAxis] >= o.center[nAxis] ? 1f : -1f;
			Rigidbody rb = c.attachedRigidbody, rbOther = oOther.attachedRigidbody;
			Vector3 vVelocity = rb != null ? rb.velocity : Vector3.zero, vOtherVelocity = rbOther != null ? rbOther.velocity : Vector3.zero;
			return new Collision
			{
				collider = oOther,
				relativeVelocity = vOtherVelocity - vVelocity,
				contacts = new ContactPoint[] { new ContactPoint { point = (vMin + vMax) * 0.5f, normal = vNormal } }
			};
		}

		// A new contact wakes c's body; a body held by a joint takes the other body's momentum along the normal,
		// which the joint then has to hold (and may break under).
		private static void Blow(Collider c, Collision oCollision)
		{
			Rigidbody rb = c.attachedRigidbody, rbOther = oCollision.rigidbody;
			if (rb == null) return;
			rb.WakeUp();
			float fClosing = Vector3.Dot(oCollision.contacts[0].normal, oCollision.relativeVelocity);
			if (rbOther != null && fClosing > 0f && rb.GetComponent<Joint>() != null)
			{
				rb.AddForce(oCollision.contacts[0].normal * (fClosing * rbOther.mass), ForceMode.Impulse);
			}
		}
	}
}
