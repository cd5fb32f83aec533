// Stand-in for the Unity engine's GeometryUtility (camera frustum planes and box tests).
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Matrix4x4 proj = camera.orthographic
				? Matrix4x4.Ortho(-camera.orthographicSize * camera.aspect, camera.orthographicSize * camera.aspect, -camera.orthographicSize, camera.orthographicSize, camera.nearClipPlane, camera.farClipPlane)
				: Matrix4x4.Perspective(camera.fieldOfView, camera.aspect, camera.nearClipPlane, camera.farClipPlane);
			// Camera space looks down -z: flip z after the camera's inverse placement.
			Matrix4x4 worldToCamera = Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(camera.transform.position, camera.transform.rotation, Vector3.one).inverse;
			return CalculateFrustumPlanes(proj * worldToCamera);
		}

		// Whether the box is inside or crosses every plane (normals pointing in).
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				if (p.GetDistanceToPoint(bounds.center) + Vector3.Dot(bounds.extents, new Vector3(Mathf.Abs(n.x), Mathf.Abs(n.y), Mathf.Abs(n.z))) < 0f) return false;
			}
			return true;
		}

		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjection)
		{
			Plane[] planes = new Plane[6];
			Vector4 w = worldToProjection.GetRow(3);
			for (int i = 0; i < 6; i++)
			{
				Vector4 row = worldToProjection.GetRow(i / 2);
				Vector4 p = (i & 1) == 0 ? w + row : w - row;
				float m = new Vector3(p.x, p.y, p.z).magnitude;
				planes[i] = new Plane(new Vector3(p.x, p.y, p.z), p.w / m);
			}
			return planes;
		}
	}
}
