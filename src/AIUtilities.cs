/*
 * Measures horizontal (XZ) distances, turns a target to face the camera, checks whether a point is
 * on screen, and classifies a box against the main camera's view. Bounds are expanded into eight
 * corners by GetAABBFromBounds, and TestAABBAgainstScreen tests those corners plane by plane,
 * reusing frustum planes that are cached once per frame in shared static fields. The camera
 * helpers return identity or false when LevelManager.Get is null.
 */
using System.Linq;
using UnityEngine;

public static class AIUtilities 
{
	public static bool ArePointsWithinXZDistanceSqr( Vector3 pt1, Vector3 pt2, float fDistanceSqr )
	{
		Vector3 vDelta = ( pt2 - pt1 );
		// Zeroing y ignores height. Comparing squared lengths avoids a square root, so callers
		// pass the squared distance, for example 25 for 5 units.
		vDelta.y = 0;
		return vDelta.sqrMagnitude < fDistanceSqr;
	}

	public static float GetXZDistanceSqrBetweenPoints( Vector3 pt1, Vector3 pt2 )
	{
		Vector3 vDelta = ( pt2 - pt1 );
		vDelta.y = 0;
		return vDelta.sqrMagnitude;
	}

	public static Quaternion GetCameraRelativeTargetRotation( Transform tTarget )
	{
		float fRotationAroundY = 0.0f;
		float fDirection = 0.0f;
		if( LevelManager.Get != null )
		{
			Vector3 vTargetPosition = tTarget.position;
			Vector3 vTargetForward = -tTarget.forward;
			Transform tCamera = LevelManager.GetCameraTransform();
			Vector3 vPositionToCamera = tCamera.position - vTargetPosition;
			vPositionToCamera.y = 0.0f;
			vPositionToCamera = vPositionToCamera.normalized;

			// Vector3.Angle is unsigned (0 to 180), so the sign of the cross product's y supplies
			// which way to turn around Y.
			Vector3 crossProduct = Vector3.Cross( vTargetForward, vPositionToCamera );
			if( crossProduct.y < 0 )
			{
				fDirection = -1.0f;
			}
			else
			{
				fDirection = 1.0f;
			}
			
			fRotationAroundY = Vector3.Angle( vTargetForward, vPositionToCamera );
		}
		
		
		// If LevelManager.Get is null, both values stay zero and this returns the identity
		// rotation.
		return Quaternion.Euler( 0.0f, ( fRotationAroundY * fDirection ), 0.0f );
	}

	public static bool IsPointOnScreen( Vector3 pt )
	{
		if( LevelManager.Get != null )
		{
			Vector3 vScreenPt = LevelManager.GetCamera().WorldToScreenPoint( pt );
			if( vScreenPt.x > 0 && vScreenPt.x < Screen.width &&
			    vScreenPt.y > 0 && vScreenPt.y < Screen.height )
			{
				return true;
			}
		}
		return false;
	}

	public static void GetAABBFromBounds( Bounds bounds, ref Vector3[] vAABB )
	{
		// vAABB needs at least eight slots. Slots 0 and 1 hold min and max, and slots 2 to 7 mix
		// their components into the remaining corners.
		vAABB[ 0 ] = bounds.min;
		vAABB[ 1 ] = bounds.max;
		vAABB[ 2 ] = new Vector3( vAABB[ 0 ].x, vAABB[ 0 ].y, vAABB[ 1 ].z );
		vAABB[ 3 ] = new Vector3( vAABB[ 0 ].x, vAABB[ 1 ].y, vAABB[ 0 ].z );
		vAABB[ 4 ] = new Vector3( vAABB[ 1 ].x, vAABB[ 0 ].y, vAABB[ 0 ].z );
		vAABB[ 5 ] = new Vector3( vAABB[ 0 ].x, vAABB[ 1 ].y, vAABB[ 1 ].z );
		vAABB[ 6 ] = new Vector3( vAABB[ 1 ].x, vAABB[ 0 ].y, vAABB[ 1 ].z );
		vAABB[ 7 ] = new Vector3( vAABB[ 1 ].x, vAABB[ 1 ].y, vAABB[ 0 ].z );
	}
	
	public enum EScreenTestResult
	{
		k_eInside,
		k_eOutside,
		k_eOverlapping
	};
	
	private static int m_cameraFrustumPlanesFrame = 0;
	private static Plane[] m_cameraFrustumPlanes = null;
	public static EScreenTestResult TestAABBAgainstScreen( Vector3[] vAABB )
	{
		// Planes are recomputed only when the frame changes, so every test in one frame shares
		// them.
		if( m_cameraFrustumPlanesFrame != Time.frameCount )
		{
			m_cameraFrustumPlanesFrame = Time.frameCount;
			m_cameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes( Camera.main );
		}
		// test against near, far, right, left top, bottom
		int insideCount = 0;
		int nCount = m_cameraFrustumPlanes.Length;
		for( int nPlane = 0; nPlane < nCount; ++nPlane )
		{
			int planeInside = 1;
			int pointsOutside = 8;
			for( int nPoint = 0; nPoint < 8; ++nPoint )
			{
				if( !m_cameraFrustumPlanes[ nPlane ].GetSide( vAABB[ nPoint ] ) )
				{
					planeInside = 0;
					pointsOutside--;
				}
			}
			
			// All eight corners are outside this one plane, so the whole box is outside.
			if( pointsOutside == 0 )
			{
				return EScreenTestResult.k_eOutside;
			}
			insideCount += planeInside;
		}

		// Inside only when every corner is inside all six planes. Any split is reported as
		// overlapping.
		if( insideCount == 6 )
		{
			return EScreenTestResult.k_eInside;
		}
		else
		{
			return EScreenTestResult.k_eOverlapping;
		}
	}
	
	public static EScreenTestResult TestBoundsAgainstScreen( Bounds bounds )
	{
		// build aabb from bounds
		Vector3[] vAABB = new Vector3[ 8 ];
		GetAABBFromBounds( bounds, ref vAABB );
		return TestAABBAgainstScreen( vAABB );
	}
}
