// Stand-in for the Unity engine: Transform, the position, rotation and scale of a GameObject in a
// parent/child hierarchy, with the conversions between local and world space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_vLocalPosition = Vector3.zero;
		internal Quaternion m_qLocalRotation = Quaternion.identity;
		internal Vector3 m_vLocalScale = Vector3.one;
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Transform() { }

		// ---- hierarchy ----
		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_parent)) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be parented to its own child"); return; }
			bool bWasActive = m_gameObject.activeInHierarchy;
			Vector3 vPos = position, vScale = lossyScale;
			Quaternion qRot = rotation;
			DetachFromParent();
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			if (worldPositionStays)
			{
				position = vPos;
				rotation = qRot;
				localScale = p == null ? vScale : Divide(vScale, p.lossyScale);
			}
			bool bActive = m_gameObject.activeInHierarchy;
			// Unity sends OnTransformParentChanged and OnTransformChildrenChanged on a reparent;
			// this stub sends neither from here.
			if (bActive != bWasActive) m_gameObject.HierarchyActiveChanged(bActive);
		}
		internal void DetachFromParent()
		{
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = null;
		}
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.m_parent) if (ReferenceEquals(t, p)) return true;
			return false;
		}
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string sPart in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.m_children) if (c.m_gameObject.m_sName == sPart) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		// ---- local values ----
		public Vector3 localPosition { get { return m_vLocalPosition; } set { m_vLocalPosition = value; } }
		public Quaternion localRotation { get { return m_qLocalRotation; } set { m_qLocalRotation = value; } }
		public Vector3 localScale { get { return m_vLocalScale; } set { m_vLocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_qLocalRotation.eulerAngles; } set { m_qLocalRotation = Quaternion.Euler(value); } }

		// ---- world values ----
		public Vector3 position
		{
			get { return m_parent == null ? m_vLocalPosition : m_parent.TransformPoint(m_vLocalPosition); }
			set { m_vLocalPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_qLocalRotation : m_parent.rotation * m_qLocalRotation; }
			set { m_qLocalRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_parent == null ? m_vLocalScale : Vector3.Scale(m_parent.lossyScale, m_vLocalScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(m_vLocalPosition, m_qLocalRotation, m_vLocalScale);
				return m_parent == null ? m : m_parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		// ---- conversions ----
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_qLocalRotation * Vector3.Scale(p, m_vLocalScale) + m_vLocalPosition;
			return m_parent == null ? v : m_parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(m_qLocalRotation) * (p - m_vLocalPosition), m_vLocalScale);
		}
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		// ---- movement ----
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}
