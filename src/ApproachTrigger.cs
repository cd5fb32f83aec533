/*
 * Every frame, sets this object's sphere trigger radius to its centre's XZ distance from the main
 * camera's top frustum plane, plus 25 units.
 */
using UnityEngine;

public class ApproachTrigger : MonoBehaviour
{
	#region Member Vars

	private const int k_nTopPlane = 3;

	private SphereCollider m_collider;

	#endregion

	/// <summary>
	/// Point-to-line distance for a*x + b*y + c = 0; (3, 4) with a=1, b=0, c=0 gives 3.
	/// </summary>
	private static float PointLineDist2d(float x0, float y0, float a, float b, float c)
	{
		return Mathf.Abs(a * x0 + b * y0 + c) / Mathf.Sqrt(a * a + b * b);
	}

	private void Awake()
	{
		m_collider = collider as SphereCollider;
	}

	private void Update()
	{
		Vector3 center = m_collider.bounds.center;

		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

		Plane topPlane = planes[k_nTopPlane];

		Vector3 n = topPlane.normal;

		float shortestDist = PointLineDist2d(center.x, center.z, n.x, n.z, topPlane.distance);

		float collWidth = 25.0f;
		float radius = shortestDist + collWidth;

		m_collider.radius = radius;
	}
}
