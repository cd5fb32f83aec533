/*
 * Keeps up to 32 world-space points for a car to follow and draws them as a flat ribbon mesh
 * ending in an arrowhead. Callers begin a path with one of the New methods, extend it with
 * AddPathPoint or AddBezierPathPoint, which fills long hops with cubic-curve points, and trim its
 * head with EatPath as the car advances. GetControlsToFollowPath turns the path into throttle,
 * steer and handbrake through GetControlsToDriveToPoint, optionally aiming at a camera-scaled,
 * mirrored point. m_nCurrentDrawIndex is the shared point count, and m_bUpdateMeshNeeded is the
 * dirty flag that Update, via UpdateMesh, consumes each unpaused frame.
 */
using UnityEngine;

[RequireComponent (typeof (CarPhysics))]
public class TrajectoryPath : MonoBehaviour
{
	/// <summary>
	/// Capacity of the path; the ribbon uses two vertices per point (slots 0 to 63), and slots 64
	/// to 66 hold the arrowhead, which Awake and UpdateMesh address directly.
	/// </summary>
	private const int k_nNumPathPoints = 32;
	private const float k_fReachDistSqr = 4f; // 2m
	private const float k_fDriveDistSqr = 0.25f; // 0.5m
	private const float k_fMinThrottle = 0.25f;
	/// <summary>
	/// Compared against a squared length when deciding to split a hop, and also used as the spacing
	/// between inserted curve points; with a value of 1 both mean one unit.
	/// </summary>
	private const float k_fMaxBezierDistance = 1f;
	private const float k_fTextureScrollSpeed = 2f; // UV's per 1 second
	private const float k_fTextureScale = 0.5f; // UV's per 1 meter

	// Mesh construction
	public Material m_pathMaterial;

	public bool m_bDrawPath = true;
	public bool m_bAnimatePath = true;
	public bool m_bAutoAccelerate = false;
	/// <summary>
	/// Chooses how GetControlsToDriveToPoint sets throttle; k_eNone leaves it at zero unless
	/// m_bAutoAccelerate forces it to 1.
	/// </summary>
	public EThrottleMode m_eThrottleMode = EThrottleMode.k_eFullThrottle;
	public enum EThrottleMode
	{
		k_eNone,
		k_eFullThrottle,
		k_eSlowToTurn,
		k_eTargetDistance
	}
	public float m_fPathWidth = 2f;
	public float m_fGroundOffset = 0.02f;
	/// <summary>
	/// Smallest gap allowed between a new point and the previous one, checked from the third point
	/// on and squared before comparing.
	/// </summary>
	public float m_fMinDistance = 2f;
	public float m_fMinHandbrakeSpeed = 10f;
	public float m_fMinHandbrakeAngle = 45f;
	public float m_fMaxReverseSpeed = 5f;
	public float m_fMinReverseAngle = 135f;
	/// <summary>
	/// Angle in degrees that maps to full steer when CarPhysics does not use angle-based steering;
	/// also scales slow-to-turn throttle.
	/// </summary>
	public float m_fMaxSteerAngle = 45f;
	/// <summary>
	/// This and the next field bound the distances over which k_eTargetDistance throttle ramps from
	/// 0 to 1.
	/// </summary>
	public float m_fMinThrottlePathLength = 5f;
	public float m_fMaxThrottlePathLength = 20f;
	/// <summary>
	/// Multiplier for the angle passed to ScaleSteeringPoint when following a mirrored path.
	/// </summary>
	public float m_fSteeringScale = 2f;


	// Properties
	private CarPhysics m_carPhysics;
	private Vector3 [] m_vPathPoints;		// contains the path definition in world space
	private int m_nCurrentDrawIndex = 1;	// between 0 and (m_nNumPathPoints-1), also the number of points to draw initally
	/// <summary>
	/// Accumulates scaled frame time only while m_bAnimatePath is set; UpdateMesh turns it into the
	/// texture scroll offset.
	/// </summary>
	private float m_fAnimationTime = 0f;
	/// <summary>
	/// Set by every path change and cleared once UpdateMesh has pushed new vertices.
	/// </summary>
	private bool m_bUpdateMeshNeeded = false;

	// Mesh objects
	private GameObject m_oPathObject;
	private Mesh m_mesh;
	private Vector3 [] m_vVertices;
	private Vector3 [] m_vNormals;
	private Vector4 [] m_vTangents;
	private Color [] m_colors;
	private Vector2 [] m_vUVs;
	private int [] m_nTriangles;


	/// <summary>
	/// Four cubic Bezier control points and the scratch array the De Casteljau reduction works in,
	/// allocated once here and reused by each AddBezierPathPoint call.
	/// </summary>
	private Vector3 [] m_vControls;
	private Vector3 [] m_vBeziers;

	
	// Use this for initialization
	void Awake()
	{
		m_carPhysics = transform.GetComponent<CarPhysics>();

		m_vPathPoints = new Vector3[k_nNumPathPoints];

		// create a mesh for drawing the path
		m_mesh = new Mesh();
		m_mesh.name = name + "Path";
		m_oPathObject = new GameObject();
		m_oPathObject.name = name + "Path";
		// The ribbon object is left unparented so its world-space vertices are not moved by the
		// car's transform; OnDisable and OnDestroy handle it separately.
		m_oPathObject.transform.parent = null;
		m_oPathObject.layer = 2; // ignore raycast layer
		MeshRenderer renderer = m_oPathObject.AddComponent<MeshRenderer>();
		renderer.castShadows = false;
		renderer.receiveShadows = false;
		renderer.material = m_pathMaterial;
		MeshFilter filter = m_oPathObject.AddComponent<MeshFilter>();
		filter.mesh = m_mesh;

		// now init the mesh info
		int nVertexCount = 3 + (k_nNumPathPoints * 2); // with room for arrow / start marker
		int nTriangleCount = (k_nNumPathPoints - 1) * 2 + 1; // with room for arrow / start marker
		m_vVertices = new Vector3[nVertexCount];
		m_vNormals = new Vector3[nVertexCount];
		m_vTangents = new Vector4[nVertexCount];
		m_colors = new Color[nVertexCount];
		m_vUVs = new Vector2[nVertexCount];
		m_nTriangles = new int[nTriangleCount * 3];
		for (int i=0; i<k_nNumPathPoints; i++)
		{
			m_vVertices[i*2] = Vector3.zero;
			m_vVertices[i*2+1] = Vector3.zero;

			m_vNormals[i*2] = Vector3.up;
			m_vNormals[i*2+1] = Vector3.up;

			m_vTangents[i*2] = new Vector4(1f, 0f, 0f, 1f);
			m_vTangents[i*2+1] = new Vector4(1f, 0f, 0f, 1f);

			m_colors[i*2] = new Color(1f,1f,1f,1f);
			m_colors[i*2+1] = new Color(1f,1f,1f,1f);

			// Initial UVs only; UpdateMesh rewrites the V coordinate of every drawn point.
			m_vUVs[i*2+0] = new Vector2(0, i);
			m_vUVs[i*2+1] = new Vector2(1, i);

			if (i > 0)
			{
				// The quad between points i-1 and i becomes triangles (even i-1, even i, odd i-1)
				// and (even i, odd i, odd i-1), filling index slots 0,1,2 and 3,4,5 in that order.
				m_nTriangles[(i-1)*6 + 0] = (i-1)*2;
				m_nTriangles[(i-1)*6 + 2] = (i-1)*2+1;
				m_nTriangles[(i-1)*6 + 1] = i*2;

				m_nTriangles[(i-1)*6 + 3] = i*2;
				m_nTriangles[(i-1)*6 + 5] = (i-1)*2+1;
				m_nTriangles[(i-1)*6 + 4] = i*2+1;
			}
		}

		// get the vertices / indices for the flourish line
		m_vVertices[64] = Vector3.zero;
		m_vVertices[65] = Vector3.zero;
		m_vVertices[66] = Vector3.zero;

		m_vNormals[64] = Vector3.up;
		m_vNormals[65] = Vector3.up;
		m_vNormals[66] = Vector3.up;

		m_vTangents[64] = new Vector4(1f, 0f, 0f, 1f);
		m_vTangents[65] = new Vector4(1f, 0f, 0f, 1f);
		m_vTangents[66] = new Vector4(1f, 0f, 0f, 1f);

		m_colors[64] = new Color(1f,1f,1f,1f);
		m_colors[65] = new Color(1f,1f,1f,1f);
		m_colors[66] = new Color(1f,1f,1f,1f);

		m_vUVs[64] = new Vector2(0f,0f);
		m_vUVs[65] = new Vector2(1f,0f);
		m_vUVs[66] = new Vector2(1f,0f);

		// The arrowhead triangle takes the final three index slots, 186 to 188, using the three
		// extra vertices.
		m_nTriangles[(k_nNumPathPoints-1)*6 + 0] = 64;
		m_nTriangles[(k_nNumPathPoints-1)*6 + 2] = 65;
		m_nTriangles[(k_nNumPathPoints-1)*6 + 1] = 66;


		// init the mesh
		m_mesh.Clear();
		m_mesh.vertices = m_vVertices;
		m_mesh.normals = m_vNormals;
		m_mesh.tangents = m_vTangents;
		m_mesh.colors = m_colors;
		m_mesh.uv = m_vUVs;
		m_mesh.triangles = m_nTriangles;
		m_mesh.RecalculateBounds();


		m_vControls = new Vector3[4];
		m_vBeziers = new Vector3[4];
	}
	
	// Update is called once per frame
	void Update()
	{
		// While paused the path is cut back to its first point and the mesh is left untouched;
		// after resuming, UpdateMesh hides the ribbon until two or more points exist again.
		if (Time.timeScale == 0.0f) { // Paused?
			m_nCurrentDrawIndex = 1;
			return;
		}

        if (m_bAnimatePath)
		{
			m_fAnimationTime += Time.deltaTime;
		}

		// Runs every unpaused frame; UpdateMesh itself decides whether to hide, skip or rebuild.
		UpdateMesh();
	}

	void OnDisable()
	{
		// The ribbon is a separate root object, so disabling this component does not hide it by
		// itself.
		if (m_oPathObject != null)
		{
			m_oPathObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (m_oPathObject != null)
		{
			// Both the ribbon object and its mesh were created in Awake outside this object's
			// hierarchy, so they are destroyed explicitly.
			Destroy(m_oPathObject);
		}
		if (m_mesh != null)
		{
			Destroy(m_mesh);
		}
	}

	// Point in path for CP towards (2,3)m in front of the car
	public void NewPathFromCar(Vector3 vWorldPos, float fDistInFrontCar = 0f)
	{
		// Point 0 is the car's position pushed fDistInFrontCar toward the target and lifted by
		// m_fGroundOffset; with only one point stored, AddPathPoint skips its distance check, so
		// the target always becomes point 1.
		Vector3 vDir = vWorldPos - transform.position;
		m_vPathPoints[0] = transform.position + vDir.normalized * fDistInFrontCar;
		m_vPathPoints[0].y += m_fGroundOffset;
		m_nCurrentDrawIndex = 1;
		m_bUpdateMeshNeeded = true;

		AddPathPoint(vWorldPos);
	}

	// Point in path for car towards (2,3)m behind the CP
	public void NewPathToCar(Vector3 vWorldPos, float fDistBehindCar = 0f)
	{
		m_vPathPoints[0] = vWorldPos;
		m_vPathPoints[0].y += m_fGroundOffset;
		m_nCurrentDrawIndex = 1;
		m_bUpdateMeshNeeded = true;

		// Reversed path: it starts at vWorldPos and ends at the car's position moved
		// fDistBehindCar toward vWorldPos along the straight line between them.
		Vector3 vDir = vWorldPos - transform.position;
		AddPathPoint(transform.position + vDir.normalized * fDistBehindCar);
	}

	// Point in path for CP towards (2,3)m in front of the car
	public void NewBezierPathFromCar(Vector3 vWorldPos, float fDistInFrontCar = 0f)
	{
		// Starts at the car moved along its own heading; with the draw index at 1,
		// AddBezierPathPoint uses the car's forward as the leaving tangent, so the curve sets off
		// straight ahead.
		m_vPathPoints[0] = transform.position + transform.forward * fDistInFrontCar;
		m_vPathPoints[0].y += m_fGroundOffset;
		m_nCurrentDrawIndex = 1;
		m_bUpdateMeshNeeded = true;

		AddBezierPathPoint(vWorldPos);
	}

	// Point in path for car towards (2,3)m behind the CP
	public void NewBezierPathToCar(Vector3 vWorldPos, float fDistBehindCar = 0f)
	{
		m_vPathPoints[0] = vWorldPos;
		m_vPathPoints[0].y += m_fGroundOffset;
		m_nCurrentDrawIndex = 1;
		m_bUpdateMeshNeeded = true;

		// The end point sits fDistBehindCar behind the car along its heading, and passing true
		// makes the car's forward the arriving tangent, so the curve meets the car in line with
		// its body.
		AddBezierPathPoint(transform.position - transform.forward * fDistBehindCar, true);
	}

	// Add a point to the path
	public bool AddPathPoint(Vector3 vWorldPos)
	{
		// Stored points carry the same offset, so it cancels in the distance check below.
		vWorldPos.y += m_fGroundOffset;

		// Once 32 points are stored the call returns false and the point is dropped.
		if (m_nCurrentDrawIndex < k_nNumPathPoints)
		{
			// Check min distance
			if (m_nCurrentDrawIndex >= 2)
			{
				// Example: m_fMinDistance 2 gives 4; a point 1.5 away has squared distance 2.25
				// and is rejected.
				float fMinDistSqr = m_fMinDistance * m_fMinDistance;
				Vector3 vPathDelta = vWorldPos - m_vPathPoints[m_nCurrentDrawIndex-1];
				if (vPathDelta.sqrMagnitude < fMinDistSqr)
				{
					return false;
				}
			}

			m_vPathPoints[m_nCurrentDrawIndex] = vWorldPos;
			m_nCurrentDrawIndex++;
			m_bUpdateMeshNeeded = true;

			return true;
		}

		return false;
	}

	// Add a point to the path
	public bool AddBezierPathPoint(Vector3 vWorldPos, bool bCarIsOutTangent = false)
	{
		vWorldPos.y += m_fGroundOffset;

		if (m_nCurrentDrawIndex < k_nNumPathPoints)
		{
			// With an empty path, as after ClearPath, the point is stored as the first one with no
			// curve.
			if (m_nCurrentDrawIndex > 0)
			{
				// Check path direction
				Vector3 vPathDeltaExit = vWorldPos - m_vPathPoints[m_nCurrentDrawIndex-1];
				if (m_nCurrentDrawIndex >= 2)
				{
					// Check min distance

					float fMinDistSqr = m_fMinDistance * m_fMinDistance;
					if (vPathDeltaExit.sqrMagnitude < fMinDistSqr)
					{
						return false;
					}
				}
				
				// split large lines for bezier curve creation
				if (vPathDeltaExit.sqrMagnitude > k_fMaxBezierDistance)
				{
					Vector3 vPrevTangent;
					Vector3 vNextTangent;

					// Calculate bezier curve controls
					float fPointDist = vPathDeltaExit.magnitude;
					float fControlDist = fPointDist / 2f;
					float fTangentDist = fControlDist;

					// Picks the end tangents: with the car as the arriving end, its forward sets
					// the end tangent; otherwise the start tangent follows the previous segment,
					// or the car's forward on the first hop, and the end tangent points from the
					// first handle to the new point.
					if (bCarIsOutTangent)
					{
						vNextTangent = transform.forward;

						if (m_nCurrentDrawIndex > 1)
						{
							vPrevTangent = (m_vPathPoints [m_nCurrentDrawIndex - 1] - m_vPathPoints [m_nCurrentDrawIndex - 2]).normalized;
						}
						else
						{
							// On the first hop the start tangent aims at the second handle, which
							// sits half the hop length back from the new point along the car's
							// forward.
							m_vControls [0] = m_vPathPoints [m_nCurrentDrawIndex - 1];
							m_vControls [2] = vWorldPos - (vNextTangent * fTangentDist);

							vPrevTangent = (m_vControls [2] - m_vControls [0]).normalized;
						}
					}
					else
					{
						if (m_nCurrentDrawIndex > 1)
						{
							vPrevTangent = (m_vPathPoints [m_nCurrentDrawIndex - 1] - m_vPathPoints [m_nCurrentDrawIndex - 2]).normalized;
						}
						else
						{
							vPrevTangent = transform.forward;
						}

						m_vControls [1] = m_vPathPoints [m_nCurrentDrawIndex - 1] + (vPrevTangent * fControlDist);
						m_vControls [3] = vWorldPos;

						vNextTangent = (m_vControls [3] - m_vControls [1]).normalized;
					}

					// Final cubic controls: start, start plus start tangent times half the hop,
					// end minus end tangent times half the hop, and end; these replace any values
					// set above.
					m_vControls [0] = m_vPathPoints [m_nCurrentDrawIndex - 1];
					m_vControls [1] = m_vPathPoints [m_nCurrentDrawIndex - 1] + (vPrevTangent * fControlDist);
					m_vControls [2] = vWorldPos - (vNextTangent * fTangentDist);
					m_vControls [3] = vWorldPos;

					// Determine how many path points will fit in between these bezier points
					float fBezierLerp = 1f / (fPointDist / k_fMaxBezierDistance);
					int nNumLerpPoints = (int)(1f/fBezierLerp);
					// Slots left keep one free for the end point; if the hop would need more
					// points, the step is widened so the inserted points fit.
					int nCurrentPathSlotsLeft = k_nNumPathPoints - m_nCurrentDrawIndex - 1;
					if (nNumLerpPoints > nCurrentPathSlotsLeft)
					{
						fBezierLerp = 1f / nCurrentPathSlotsLeft;
					}

					for (float fLerpStep = fBezierLerp; fLerpStep <= 1f - fBezierLerp; fLerpStep += fBezierLerp)
					{
						// Setup the initial controls
						for (int nControlIndex = 3; nControlIndex > 0; nControlIndex--)
						{
							for (int j = 0; j < nControlIndex; j++)
							{
								if (nControlIndex == 3)
								{
									m_vBeziers [j] = Vector3.Lerp (m_vControls [j], m_vControls [j + 1], fLerpStep);
								}
								else
								{
									m_vBeziers [j] = Vector3.Lerp (m_vBeziers [j], m_vBeziers [j + 1], fLerpStep);
								}
							}
						}

						// Never fills the last slot, so the end point below always has room.
						if (m_nCurrentDrawIndex < (k_nNumPathPoints - 1))
						{
							m_vPathPoints [m_nCurrentDrawIndex] = m_vBeziers [0];
							m_nCurrentDrawIndex++;
						}
					}
				}
			}

			// Add bezier point
			m_vPathPoints[m_nCurrentDrawIndex] = vWorldPos;
			m_nCurrentDrawIndex++;
			m_bUpdateMeshNeeded = true;

			return true;
		}

		return false;
	}

	// Clear all path points
	public void ClearPath()
	{
		// Only the count is reset; old point data stays, but UpdateMesh hides the ribbon below two
		// points.
		m_nCurrentDrawIndex = 0;
		m_bUpdateMeshNeeded = true;
	}

	// Update(): Called when point (0) is reached
	public void EatPath()
	{
		if (m_nCurrentDrawIndex > 1)
		{
			// Projects the car onto the line from point 1 toward point 0 so point 0 slides along
			// the first segment as the car advances; the Min caps it at the segment's length so
			// point 0 never moves further from point 1.
			Vector3 vPathDelta1 = m_vPathPoints[0] - m_vPathPoints[1];
			Vector3 vPathDeltaToCar = transform.position - m_vPathPoints[1];

			// Ensure point 0 lies on the previously computed path
			float fPathMagnitude = vPathDelta1.magnitude;
			if (fPathMagnitude > 0f)
			{
				Vector3 vPathDir = vPathDelta1 / fPathMagnitude;
				float fDotProjection = Mathf.Min (Vector3.Dot (vPathDir, vPathDeltaToCar), fPathMagnitude);
				m_vPathPoints[0] = m_vPathPoints[1] + vPathDir * fDotProjection;
				vPathDelta1 = m_vPathPoints[1] - m_vPathPoints[0];
			}

			// For each path point
			if (vPathDelta1.sqrMagnitude < k_fReachDistSqr)
			{
				for (int i=0; i<(m_nCurrentDrawIndex-1); i++)
				{
					m_vPathPoints[i] = m_vPathPoints[i+1];
				}

				m_nCurrentDrawIndex = Mathf.Max(m_nCurrentDrawIndex - 1, 0);
			}

			m_bUpdateMeshNeeded = true;
		}
	}

	// Update(): Called every frame by the brain to determine how to get to point (0)
	public void GetControlsToFollowPath(out float fThrottle, out float fSteer, out bool bHandbrake, bool bFollowPathEnd = false, bool bMirrorPath = false)
	{
		fThrottle = 0f;
		fSteer = 0f;
		bHandbrake = false;
		
		// With fewer than two points all outputs stay at zero and false.
		if (m_nCurrentDrawIndex > 1)
		{
			// Following the end aims at the last point, or at point 0 scaled and mirrored;
			// otherwise it aims at point 1, or at the second-to-last point scaled and mirrored.
			if (bFollowPathEnd == true)
			{
				if (bMirrorPath == true)
				{
					Vector3 vScalePoint = ScaleSteeringPoint(m_vPathPoints[0], m_fSteeringScale);
					Vector3 vMirrorPoint = MirrorPoint(vScalePoint);
					GetControlsToDriveToPoint(vMirrorPoint, out fThrottle, out fSteer, out bHandbrake);
				}
				else
				{
					GetControlsToDriveToPoint(m_vPathPoints[m_nCurrentDrawIndex-1], out fThrottle, out fSteer, out bHandbrake);
				}
			}
			else 
			{
				if (bMirrorPath == true)
				{
					Vector3 vScalePoint = ScaleSteeringPoint(m_vPathPoints[m_nCurrentDrawIndex-2], m_fSteeringScale);
					Vector3 vMirrorPoint = MirrorPoint(vScalePoint);
					GetControlsToDriveToPoint(vMirrorPoint, out fThrottle, out fSteer, out bHandbrake);
				}
				else
				{
					GetControlsToDriveToPoint(m_vPathPoints[1], out fThrottle, out fSteer, out bHandbrake);
				}
			}
		}
	}

	Vector3 ScaleSteeringPoint(Vector3 vInPoint, float fAngleScale =1)
	{
		// The reference direction is the camera's down vector flattened onto the ground plane and
		// normalized.
		Vector3 vCameraUp = -LevelManager.GetCameraTransform().up;
		vCameraUp.y = 0;
		vCameraUp.Normalize();
		Vector3 vDeltaForcePoint = vInPoint - transform.position;
		float fAngleBetween = Vector3.Angle(vCameraUp, vDeltaForcePoint);
		// A positive cross product Y means the point lies clockwise of the reference seen from
		// above, matching the positive yaw that Quaternion.Euler applies below.
		float fSign = Vector3.Cross(vCameraUp, vDeltaForcePoint).y;

		if (fSign < 0f)
		{
			fAngleBetween = - fAngleBetween;
		}
		// Example: a point 30 degrees clockwise with scale 2 is moved to 60 degrees; the clamp
		// keeps the result within half a turn either way.
		fAngleBetween *= fAngleScale;
		fAngleBetween = Mathf.Clamp(fAngleBetween, -180, +180);

		Quaternion q1 = Quaternion.Euler(0, fAngleBetween, 0);
		Vector3 newDirection = q1*vCameraUp;
		// The rotated reference is flat, so the new point lies at the car's height, at the full 3D
		// distance of the original.
		newDirection *= vDeltaForcePoint.magnitude;
		Vector3 newForcePoint = transform.position + newDirection;
		return newForcePoint;
	}

	Vector3 MirrorPoint(Vector3 vInPoint)
	{
		// Reflects the point through the car: a point 3 ahead becomes 3 behind.
		Vector3 mirrorPoint = transform.position - (vInPoint - transform.position); 
		return mirrorPoint; 
	}

	// Update(): Called every frame to determine how to drive in a point
	private void GetControlsToDriveToPoint(Vector3 vTargetPoint, out float fThrottle, out float fSteer, out bool bHandbrake)
	{
		fThrottle = 0f;
		fSteer = 0f;
		bHandbrake = false;

		// Get info about the car's current state
		Vector3 vVelocity = transform.InverseTransformDirection(rigidbody.velocity);
		
		// Get point delta
		Vector3 vTargetDelta = vTargetPoint - transform.position;
		// Within 0.5 of the target the car gets no input at all.
		if (vTargetDelta.sqrMagnitude < k_fDriveDistSqr)
		{
			return;
		}
		
		// Get direction to target
		Quaternion qForward = transform.rotation;
		Quaternion qTowardsTarget = Quaternion.LookRotation(vTargetDelta, Vector3.up);
		// Quaternion.Angle is unsigned and includes any pitch or roll difference; the sign comes
		// from the cross product Y below, negative meaning the target lies to the left.
		float fAngle = Quaternion.Angle(qForward, qTowardsTarget);
		
		// Determine which direction turn
		float fTargetSignedAngle = Vector3.Cross(transform.forward, vTargetDelta).y;
		if (fTargetSignedAngle < 0f)
		{
			fAngle = -fAngle;
		}
		
		// Steer towards target
		if (m_carPhysics.m_bAngleBasedSteering)
		{
			// Angle-based steering passes the signed angle in degrees; otherwise it is scaled so
			// m_fMaxSteerAngle gives full lock, e.g. 30 over 45 is about 0.667.
			fSteer = fAngle;
		}
		else
		{
			fSteer = Mathf.Clamp(fAngle / m_fMaxSteerAngle, -1f, +1f);
		}
		
		// Use handbrakes?
		if ((Mathf.Abs(fAngle) > m_fMinHandbrakeAngle) && (vVelocity.z > m_fMinHandbrakeSpeed))
		{
			// Set only when the target is more than m_fMinHandbrakeAngle off heading and forward
			// speed exceeds m_fMinHandbrakeSpeed.
			bHandbrake = true;
		}
		
		// Set throttle
		if (m_eThrottleMode == EThrottleMode.k_eFullThrottle)
		{
			fThrottle = 1f;
		}
		else if (m_eThrottleMode == EThrottleMode.k_eSlowToTurn)
		{
			if (m_carPhysics.m_bAngleBasedSteering)
			{
				float fScaledSteer = Mathf.Clamp(fAngle / m_fMaxSteerAngle, -1f, +1f);
				// Slow-to-turn eases off as steer grows, floored at k_fMinThrottle: with a 45
				// limit, 30 degrees gives 0.333, and 45 or more gives 0.25.
				fThrottle = Mathf.Clamp(1f - Mathf.Abs(fScaledSteer), k_fMinThrottle, 1f);
			}
			else
			{
				fThrottle = Mathf.Clamp(1f - Mathf.Abs(fSteer), k_fMinThrottle, 1f);
			}
		}
		else if (m_eThrottleMode == EThrottleMode.k_eTargetDistance)
		{
			// Ramps with distance to the target: with 5 and 20, a target 12.5 away gives 0.5, 5 or
			// closer gives 0, and 20 or more gives 1.
			fThrottle = Mathf.Clamp01( (vTargetDelta.magnitude - m_fMinThrottlePathLength) / (m_fMaxThrottlePathLength - m_fMinThrottlePathLength) );
		}
		
		if (m_bAutoAccelerate)
		{
			// Overrides whichever mode set the throttle.
			fThrottle = 1f;
		}
	}

	// Update(): Called every frame to update the draw container
	public void UpdateMesh()
	{
		// Don't draw if disabled
		if (!m_bDrawPath || !LevelManager.Get.IsHUDWanted() || LevelManager.Get.IsGameOver() || (m_nCurrentDrawIndex <= 1))
		{
			// Hidden when drawing is off, the HUD is not wanted, the game is over, or fewer than
			// two points exist.
			m_oPathObject.SetActive(false);
			return;
		}

		// With nothing changed and no scrolling there is nothing to rebuild, so the previous mesh
		// stays.
		if (!m_bUpdateMeshNeeded && !m_bAnimatePath)
		{
			return;
		}

		// Reenable path
		m_oPathObject.SetActive(true);

		// Compute rectangles along line
		if (m_nCurrentDrawIndex > 1)
		{
			// Starts as the last point reflected away from the one before it, a virtual point past
			// the end; in the loop it then holds the previously processed point.
			Vector3 vLastDelta = m_vPathPoints[m_nCurrentDrawIndex-1] - (m_vPathPoints[m_nCurrentDrawIndex-2] - m_vPathPoints[m_nCurrentDrawIndex-1]);

			// V starts at 1 minus the fractional scroll, so the texture moves at 2 UVs per second,
			// and drops by half of each segment length while walking back toward point 0.
			float fTextureOffset = 1f - ((m_fAnimationTime * k_fTextureScrollSpeed) % 1f);
			for (int i=(m_nCurrentDrawIndex-1); i>=0; i--)
			{
				// Side direction per point: the end uses its last segment, middle points use the
				// chord from the previous to the next point, and point 0 uses its first segment;
				// crossing with up gives a horizontal perpendicular.
				Vector3 vPathDelta = (i > 0) ? (m_vPathPoints[i-1] - vLastDelta) : (m_vPathPoints[i] - vLastDelta);
				Vector3 vNormal = Vector3.Cross(vPathDelta, Vector3.up).normalized;

				// animate the texture
				float fDist = (i < (m_nCurrentDrawIndex-1)) ? (m_vPathPoints[i]-vLastDelta).magnitude : 0f;
				fTextureOffset -= (fDist * k_fTextureScale);

				// setup the vertices
				m_vVertices[(i*2)]   = m_vPathPoints[i] - (vNormal * m_fPathWidth/2f);
				// The two edge vertices sit half the path width on either side of the point.
				m_vVertices[(i*2)+1] = m_vPathPoints[i] + (vNormal * m_fPathWidth/2f);
				
				// setup the texture
				m_vUVs[(i*2)] = new Vector2(0, fTextureOffset);
				m_vUVs[(i*2)+1] = new Vector2(1, fTextureOffset);

				// remember the last position for the next calculation
				vLastDelta = m_vPathPoints[i];
			}

			// Unused slots collapse onto the last drawn pair, so their quads have zero area and
			// slot 31 always holds the final point's edges.
			for (int i=m_nCurrentDrawIndex; i<k_nNumPathPoints; i++)
			{
				m_vVertices[i*2]   = m_vVertices[(i-1)*2];
				m_vVertices[i*2+1] = m_vVertices[(i-1)*2+1];
			}
		}


		// create the arrowhead

		// get a 90 degree rotation on the 2 vertices for the tip
		Vector3 vTipDir = (m_vVertices[k_nNumPathPoints*2 - 2] - m_vVertices[k_nNumPathPoints*2 - 1]).normalized;
		Vector3 vTipNormal = (m_vPathPoints[m_nCurrentDrawIndex-1] - m_vPathPoints[m_nCurrentDrawIndex-2]).normalized;

		m_vVertices[k_nNumPathPoints*2] = m_vVertices[k_nNumPathPoints*2 - 2] + vTipDir * m_fPathWidth/2f;
		m_vVertices[k_nNumPathPoints*2 + 1] = m_vVertices[k_nNumPathPoints*2 - 1] - vTipDir * m_fPathWidth/2f;
		
		// Average of two vertex points for the middle vertex plus the normal determined above
		m_vVertices[k_nNumPathPoints*2 + 2] = ((m_vVertices[k_nNumPathPoints*2 + 0] + m_vVertices[k_nNumPathPoints*2 + 1]) / 2f) + (vTipNormal * m_fPathWidth);

		// update the mesh
		m_mesh.vertices = m_vVertices;
		m_mesh.uv = m_vUVs;
		m_mesh.RecalculateBounds();
		
		m_bUpdateMeshNeeded = false;
	}
}
