/*
 * Builds a curved path from the point directly behind the car, at the target's distance, sweeping
 * round to a world-space target. It stores the path as car-local points, draws it as a flat ribbon
 * mesh on a child object, and turns its last point into throttle, steer and handbrake inputs.
 * CreateArcFromBehind and ClearArc only mark the mesh dirty. Update then calls UpdateMesh, which
 * rebuilds the ribbon's vertices once per change.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
public class TrajectoryArc : MonoBehaviour 
{
	private const int k_nNumArcPoints = 36;
	private const float k_fArcPointAngle = 10f;
	/// <summary>
	/// Targets within this distance produce no arc. It is also the ribbon's inner radius: inner
	/// vertices are scaled to lie 3 units from the car.
	/// </summary>
	private const float k_fInsideRadius = 3f;
	/// <summary>
	/// Besides being the throttle floor, it is compared against a squared distance, so targets
	/// within 0.5 units give zero controls.
	/// </summary>
	private const float k_fMinThrottle = 0.25f;
	
	private Transform m_transform;
	private CarPhysics m_carPhysics;

	public Material m_arcMaterial;
	
	public bool m_bDrawArc = true;

	public enum EThrottleMode
	{
		k_eNone,
		k_eFullThrottle,
		k_eSlowToTurn,
		k_eTargetDistance
	}
	public EThrottleMode m_eThrottleMode = EThrottleMode.k_eFullThrottle;
	
	public float m_fGroundOffset = 0.02f;
	public float m_fMinHandbrakeSpeed = 10f;
	public float m_fMinHandbrakeAngle = 45f;
	public float m_fMaxReverseSpeed = 5f;
	public float m_fMinReverseAngle = 135f;

	public float m_fMaxSteerAngle = 45f;

	public float m_fMinThrottlePathLength = 5f;
	public float m_fMaxThrottlePathLength = 20f;

	public bool m_bNonPhysicsSteering = false;


	private Vector3[] m_vArcPoints;		// local offsets from vehicle position
	/// <summary>
	/// Count of valid entries in m_vArcPoints; zero means no arc, and both control and mesh code
	/// read only this many.
	/// </summary>
	private int m_nNumArcPoints;
	private float m_fArcRadius;
	private float m_fArcAngle;

	/// <summary>
	/// Dirty flag set by CreateArcFromBehind and ClearArc and cleared only after UpdateMesh has
	/// rebuilt the ribbon.
	/// </summary>
	private bool m_bUpdateMeshNeeded;
	private GameObject m_oArcObject;
	private Mesh m_mesh;
	private Vector3[] m_vVertices;
	private Vector3[] m_vNormals;
	private Vector4[] m_vTangents;
	private Color[] m_colors;
	private Vector2[] m_vUVs;
	private int[] m_nTriangles;

	void Awake()
	{
		// Cache components to be safe for the platform we're running on.
		m_transform = transform;
		m_carPhysics = transform.GetComponent<CarPhysics>();

		// Generate the arc.
		m_vArcPoints = new Vector3[k_nNumArcPoints];

		// Generate arc points mesh that we can display to the user.
		m_mesh = new Mesh();
		m_mesh.name = this.name + "Arc";
		m_oArcObject = new GameObject();
		m_oArcObject.name = this.name + "Arc";
		m_oArcObject.transform.parent = m_transform;
		m_oArcObject.transform.position = m_transform.position;
		m_oArcObject.transform.rotation = m_transform.rotation;
		// Unity's built-in layer 2 is Ignore Raycast, so raycasts skip the ribbon.
		m_oArcObject.layer = 2;

		MeshRenderer mr = m_oArcObject.AddComponent<MeshRenderer>();
		mr.castShadows = false;
		mr.receiveShadows = false;
		mr.material = m_arcMaterial;
		
		MeshFilter mf = m_oArcObject.AddComponent<MeshFilter>();
		mf.mesh = m_mesh;

		// Each arc point contributes two vertices, one per ribbon edge. The 35 quads between them
		// give 70 triangles and 210 indices, and these sizes never change.
		int nNumVerts = k_nNumArcPoints * 2;
		int nNumTris = (k_nNumArcPoints - 1) * 2;
		m_vVertices = new Vector3[nNumVerts];
		m_vNormals = new Vector3[nNumVerts];
		m_vTangents = new Vector4[nNumVerts];
		m_colors = new Color[nNumVerts];
		m_vUVs = new Vector2[nNumVerts];
		m_nTriangles = new int[nNumTris * 3];
		for (int i = 0; i < k_nNumArcPoints; ++i)
		{
			m_vVertices[i*2] = Vector3.zero;
			m_vVertices[i*2+1] = Vector3.zero;
			m_vNormals[i*2] = Vector3.up;
			m_vNormals[i*2+1] = Vector3.up;
			m_vTangents[i*2] = new Vector4(1f, 0f, 0f, 1f);
			m_vTangents[i*2+1] = new Vector4(1f, 0f, 0f, 1f);
			m_colors[i*2] = new Color(1f, 1f, 1f, 1f);
			m_colors[i*2+1] = new Color(1f, 1f, 1f, 1f);
			// V starts as the raw point index; UpdateMesh rescales it to run from 0 to 1 over the
			// used points.
			m_vUVs[i*2] = new Vector2(0f, i);
			m_vUVs[i*2+1] = new Vector2(1f, i);

			if (i > 0)
			{
				// Each quad between points i-1 and i is split into two triangles. Writing slot +2
				// before +1 sets their winding.
				m_nTriangles[(i-1)*6] = (i-1)*2;
				m_nTriangles[(i-1)*6+2] = (i-1)*2+1;
				m_nTriangles[(i-1)*6+1] = i*2;

				m_nTriangles[(i-1)*6+3] = i*2;
				m_nTriangles[(i-1)*6+5] = (i-1)*2+1;
				m_nTriangles[(i-1)*6+4] = i*2+1;
			}
		}
		m_mesh.Clear();
		m_mesh.vertices = m_vVertices;
		m_mesh.normals = m_vNormals;
		m_mesh.tangents = m_vTangents;
		m_mesh.colors = m_colors;
		m_mesh.uv = m_vUVs;
		m_mesh.triangles = m_nTriangles;
		m_mesh.RecalculateBounds();
	}

	void Update()
	{
		// While paused, the arc is emptied and no rebuild runs. The dirty flag stays set, so the
		// first unpaused Update hides the ribbon.
		if (Time.timeScale == 0f)
		{
			ClearArc();
			return;
		}

		// Regenerate mesh if we changed shape.
		UpdateMesh();
	}

	public void CreateArcFromBehind(Vector3 vWorldPos)
	{
		ClearArc();

		// Map target position from world space to our local space.
		Vector3 vCarSpaceTargetPoint = m_transform.InverseTransformPoint(vWorldPos);
		
		// Calculate turn radius to reach target position.
		m_fArcRadius = vCarSpaceTargetPoint.magnitude;
		if (m_fArcRadius <= k_fInsideRadius)
		{
			return;
		}
		
		Quaternion qCarOrientation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
		Quaternion qTargetOrientation = Quaternion.LookRotation(vCarSpaceTargetPoint, Vector3.up);
		m_fArcAngle = Quaternion.Angle(qCarOrientation, qTargetOrientation);
		// A zero angle means the target lies straight behind the car, so the arc stays empty.
		if (m_fArcAngle == 0f)
		{
			return;
		}

		// Get arc angle sign.
		float fCross = Vector3.Cross(Vector3.forward, vCarSpaceTargetPoint).y;
		// A negative cross y means the target is on the car's left. The sign later decides which
		// ribbon edge is inner.
		if (fCross < 0f)
		{
			m_fArcAngle = -m_fArcAngle;
		}

		// Generate points that make up arc.
		Vector3 vPointOnArcFromCar = (Vector3.forward * m_fArcRadius) + (Vector3.up * m_fGroundOffset);
		// Slerp fraction per step, so consecutive points are 10 degrees apart. The sweep is at
		// most 180 degrees, so this stays well under the 36 slots.
		float fStep = k_fArcPointAngle/Mathf.Abs(m_fArcAngle);
		float fAngle = 0f;
		while (fAngle <= 1f)
		{
			Quaternion q = Quaternion.Slerp(qCarOrientation, qTargetOrientation, fAngle);
			m_vArcPoints[m_nNumArcPoints++] = q * vPointOnArcFromCar;
			fAngle += fStep;
		}

		// Unless the last sample landed exactly on 1, the exact target direction is appended. This
		// makes the final point the one GetControlsToFollowArc steers toward.
		if (fAngle - fStep < 1f)
		{
			m_vArcPoints[m_nNumArcPoints++] = qTargetOrientation * vPointOnArcFromCar;
		}

		m_bUpdateMeshNeeded = true;
	}
	
	public void ClearArc()
	{
		m_nNumArcPoints = 0;
		m_fArcAngle = 0f;
		m_bUpdateMeshNeeded = true;
	}

	/// <summary>
	/// All outputs stay zero when no arc exists. With bMirrorPath, the last point is reflected
	/// through the car so the car heads the opposite way.
	/// </summary>
	public void GetControlsToFollowArc(out float fThrottle, out float fSteer, out bool bHandbrake, bool bMirrorPath = false)
	{
		fThrottle = 0f;
		fSteer = 0f;
		bHandbrake = false;
	
		if (m_nNumArcPoints > 0)
		{
			if (bMirrorPath)
			{
				GetControlsToDriveToPoint(MirrorPoint(m_transform.TransformPoint(m_vArcPoints[m_nNumArcPoints-1])), out fThrottle, out fSteer, out bHandbrake);
			}
			else
			{
				GetControlsToDriveToPoint(m_transform.TransformPoint(m_vArcPoints[m_nNumArcPoints-1]), out fThrottle, out fSteer, out bHandbrake);
			}
		}
	}

	private Vector3 MirrorPoint(Vector3 vInPoint)
	{
		// Point reflection: the result equals twice the car position minus the input.
		Vector3 vOutPoint = m_transform.position - (vInPoint - m_transform.position);
		return vOutPoint;
	}

	private void GetControlsToDriveToPoint(Vector3 vTargetPoint, out float fThrottle, out float fSteer, out bool bHandbrake)
	{
		fThrottle = 0f;
		fSteer = 0f;
		bHandbrake = false;
		
		// Local z velocity is the forward speed used by the handbrake and turn-rate checks.
		Vector3 vCarSpaceVelocity = m_transform.InverseTransformDirection(rigidbody.velocity);
		
		Vector3 vSeekDirection = vTargetPoint - m_transform.position;
		if (vSeekDirection.sqrMagnitude < k_fMinThrottle)	// too close to point
		{
			return;
		}
		
		Quaternion qOrientation = m_transform.rotation;
		Quaternion qSeekRotation = Quaternion.LookRotation(vSeekDirection, Vector3.up);
		float fRotateAngle = Quaternion.Angle(qOrientation, qSeekRotation);
		
		float fCross = Vector3.Cross(m_transform.forward, vSeekDirection).y;
		if (fCross < 0f)
		{
			fRotateAngle = -fRotateAngle;
		}
		
		if (m_bNonPhysicsSteering)
		{
			// Rotates the transform directly by at most turn rate times deltaTime. Example: 90
			// deg/s at 0.02 s allows 1.8 degrees, so a 36 degree error gives fraction 0.05. Steer
			// is then zero.
			float fMaxTurn = (vCarSpaceVelocity.z < m_carPhysics.m_fMaxSpeedToTurn) ? 
				m_carPhysics.m_fMaximumTurn : m_carPhysics.m_fMinimumTurn;
			float fMaxAngle = fMaxTurn * Time.deltaTime;
			float fFraction = Mathf.Min(fMaxAngle/Mathf.Abs(fRotateAngle), 1f);
			
			m_transform.rotation = Quaternion.Slerp(qOrientation, 
			                                        qSeekRotation, 
			                                        fFraction);
			
			fSteer = 0f;
		}
		else
		{
			// Example: a 22.5 degree error with a 45 degree maximum steers 0.5.
			fSteer = Mathf.Clamp(fRotateAngle/m_fMaxSteerAngle, -1f, 1f);
		}
		
		// Apply handbrake on sharp turns at speed.
		if (Mathf.Abs(fRotateAngle) > m_fMinHandbrakeAngle &&
		    vCarSpaceVelocity.z > m_fMinHandbrakeSpeed)
		{
			bHandbrake = true;
		}
		
		// Get throttle.
		if (m_eThrottleMode == EThrottleMode.k_eFullThrottle)
		{
			fThrottle = 1f;			
		}
		else if (m_eThrottleMode == EThrottleMode.k_eSlowToTurn)
		{
			// Example: steer 0.9 gives 0.1, raised to the 0.25 floor. In non-physics steering
			// fSteer is zero, so this gives full throttle.
			fThrottle = Mathf.Clamp(1f - Mathf.Abs(fSteer), k_fMinThrottle, 1f);
		}
		else if (m_eThrottleMode == EThrottleMode.k_eTargetDistance)
		{
			// Linear ramp: distance 12.5 with limits 5 and 20 gives 7.5/15 = 0.5. k_eNone leaves
			// throttle at zero.
			fThrottle = Mathf.Clamp01((vSeekDirection.magnitude-m_fMinThrottlePathLength)/(m_fMaxThrottlePathLength-m_fMinThrottlePathLength));
		}
	}

	public void UpdateMesh()
	{
		if (!m_bUpdateMeshNeeded)
		{
			return;
		}

		// Fewer than two points cannot form a quad, so the ribbon is hidden.
		if (!m_bDrawArc || !LevelManager.Get.IsHUDWanted() || m_nNumArcPoints <= 1)
		{
			m_oArcObject.SetActive(false);
			return;
		}

		m_oArcObject.SetActive(true);
		
		// Example: radius 12 gives 0.25, putting inner vertices 3 units from the car.
		float fExtRatio = k_fInsideRadius/m_fArcRadius;

		for (int i = 0; i < m_nNumArcPoints; ++i)
		{
			// Swapping which slot holds the inner edge as the sweep direction reverses keeps
			// triangle winding facing the same way.
			if (m_fArcAngle > 0f)
			{
				// Arc is turning right.
				m_vVertices[i*2] = m_vArcPoints[i] * fExtRatio;
				m_vVertices[i*2+1] = m_vArcPoints[i];
			}
			else
			{
				// Arc is turning left.
				m_vVertices[i*2] = m_vArcPoints[i];
				m_vVertices[i*2+1] = m_vArcPoints[i] * fExtRatio;
			}

			// Example: 10 points give V steps of 1/9, from 0 to 1.
			float fV = (float)i/(float)(m_nNumArcPoints-1);
			m_vUVs[i*2] = new Vector2(0f, fV);
			m_vUVs[i*2+1] = new Vector2(1f, fV);
		}
		
		// Unused slots collapse onto the last pair, so leftover triangles have zero area and the
		// fixed index buffer needs no change.
		for (int i = m_nNumArcPoints; i < k_nNumArcPoints; ++i)
		{
			m_vVertices[i*2] = m_vVertices[(i-1)*2];
			m_vVertices[i*2+1] = m_vVertices[(i-1)*2+1];
		}

		// Only positions and UVs change; normals, tangents, colours and triangles keep their Awake
		// values.
		m_mesh.vertices = m_vVertices;
		m_mesh.uv = m_vUVs;
		m_mesh.RecalculateBounds();

		m_bUpdateMeshNeeded = false;
	}
}
