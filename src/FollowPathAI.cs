using UnityEngine;

// requirements for the script
[RequireComponent(typeof(DriveAI))]

// script class
public class FollowPathAI : MonoBehaviour
{
	// constants for FollowPathAI
	const	float	k_fReachPointDist	= 2.0f;
	const	float	k_fLookAhead		= 15.0f;
	
	// enums used for FollowPathAI
	public enum EFollowState
	{
		k_eNone,
		k_eFollowPath,
	};
	
	
	// variables of type PointPath
	private PointPathData	m_path;

	// components of type CarPhysics
	private CarPhysics		m_carPhysics;

	// components of type DriveAI
	private DriveAI			m_driveAI;

	// components of type NavigateAI
	private NavigateAI		m_navigateAI;

	// variables of type EFollowState
	private EFollowState	m_eFollowState;

	// variables of type float array
	private float[]			m_fPointPathDistances;

	// variables of type Vector3
	private Vector3			m_vStartPosition;

	// variables of type int
	private int				m_nNextPathPointIndex;
	
	// don't serialize this cos it resets when you hit start ai
	private float			m_fPathPointTimeout = float.PositiveInfinity; 

	// public access
	public int			NextPathPointIndex		{ get { return m_nNextPathPointIndex; } set { m_nNextPathPointIndex = value; } }
	
	public	PointPathData Path					{ set { m_path = value; } }

	// script functions
	public bool		IsPathComplete()
	{
		if(m_path == null
		|| m_path.m_vPathPoints == null
		|| m_path.m_vPathPoints.Length == 0
		|| m_nNextPathPointIndex < m_path.m_vPathPoints.Length - 1)
			return false;
		
		if(m_nNextPathPointIndex == m_path.m_vPathPoints.Length)
			return true;

		float fSqrDistToDestination = (transform.position - m_path.m_vPathPoints[m_nNextPathPointIndex]).sqrMagnitude;
		return (fSqrDistToDestination <= (k_fReachPointDist * k_fReachPointDist));
	}
	
	// called on initialisation
	void Awake()
	{
		// cache components
		m_carPhysics 	= GetComponent<CarPhysics>();
		m_driveAI		= GetComponent<DriveAI>();
		m_navigateAI	= GetComponent<NavigateAI>();
		
		// check required components
		if(m_driveAI == null)
		{
			Debug.Log("ERROR: " + name + " has no DriveAI script so cannot drive - please add it now.", gameObject);
			enabled = false;
			return;
		}
		
		// init variables
		m_nNextPathPointIndex 		= 0;
	}

	// called once per item at beginning 
	void Start()
	{
		// init meta data stuff
		if(m_path.m_bHasMetaData)
		{
			if(m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fSpeedMPH > 0.0f)
			{
				m_carPhysics.TopSpeedMPH = m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fSpeedMPH;
			}
			
			if(m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fStopTime > 0.0f)
			{
				m_fPathPointTimeout 	= Time.time + m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fStopTime;
			}
			else
			{
				m_fPathPointTimeout 	= float.PositiveInfinity;
			}
		}
		
		// activate drive ai
		ChangeFollowState(EFollowState.k_eFollowPath);
	}
	
	// called once a frame
	void Update()
	{
		if(Time.timeScale == 0.0f
		 || LevelManager.Get.IsCutsceneControlling(gameObject))
			return;
		
		// update ai according to state
		switch(m_eFollowState)
		{
			case EFollowState.k_eFollowPath:
			{
				
				// get current vector and up to the target path point
				Vector3 vPoint 			  = m_path.m_vPathPoints[m_nNextPathPointIndex];
				Vector3 vActorToPointPath = transform.position - vPoint;
			
				// build look ahead point
				// get previous point to work out path
				// if first point then use start thing
				float fProjDist			= 0.0f;
				Vector3 vLookAheadPoint = vPoint;
				Vector3 vPrevPoint;
				if(m_nNextPathPointIndex == 0)
				{
					vPrevPoint			= m_vStartPosition - vPoint;
				}
				else 
				{
					vPrevPoint			= m_path.m_vPathPoints[m_nNextPathPointIndex-1] - vPoint;		
				}
				
				// only do dist if it has a length
				float fPathLength		= vPrevPoint.magnitude;
				if(fPathLength > 0.0f)
				{
					// get normalised vector
					Vector3 vPathNorm = vPrevPoint / fPathLength;
					
					// get how far down face path player is
					fProjDist = Mathf.Min( Vector3.Dot( vPathNorm, vActorToPointPath ), fPathLength );
				}
		
				// project lookahead back to current point
				// check to see if the dot product was longer than lookahead shift remaining amount 
				if(fProjDist >= k_fLookAhead)
				{
					// project lookahead point back from the current position
					Vector3 vbs 				= vPrevPoint / fPathLength * (fProjDist - k_fLookAhead);
					vLookAheadPoint 			= vPoint + vbs;
				}
				else
				{
					// work out amount 
					float fDistRemaining 		= k_fLookAhead - fProjDist;

					// reuse loop variables
					for(int i=m_nNextPathPointIndex; i<m_path.m_vPathPoints.Length - 1; i++)
					{
						// get the distance
						float fCurrDist 		= m_fPointPathDistances[i+1] - m_fPointPathDistances[i];
						
						if(fCurrDist >= fDistRemaining)
						{
							Vector3 vbe = m_path.m_vPathPoints[i+1] - m_path.m_vPathPoints[i];
							Vector3 vbs = vbe / fCurrDist * fDistRemaining;
							vLookAheadPoint = m_path.m_vPathPoints[i] + vbs;
							break;
						}
						else
						{
							fDistRemaining = fDistRemaining - fCurrDist;
						}
					}
				}	
				
				// update drive ai drive point - for either navigate ai or drive ai
				if(m_navigateAI)
				{
					m_navigateAI.m_vTargetPoint = vLookAheadPoint;

					if(m_navigateAI.NavState != NavigateAI.ENavState.k_eDriveToTarget)
					{
						return;
					}
				}
				else
				{
					m_driveAI.m_vDrivePoint = vLookAheadPoint;
				}
				
				// if path point is within range then move on
				if(fProjDist < k_fReachPointDist || Time.time > m_fPathPointTimeout)
				{
					m_nNextPathPointIndex++;
					
					// if at end of path point array then stop
					if(m_nNextPathPointIndex >= m_path.m_vPathPoints.Length)
					{
						ChangeFollowState(EFollowState.k_eNone);
						return;
					}
					
					// set up new meta data stuff
					if(m_path.m_bHasMetaData)
					{
						if(m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fSpeedMPH > 0.0f)
						{
							 m_carPhysics.TopSpeedMPH = m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fSpeedMPH;
						}
						
						if(m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fStopTime > 0.0f)
						{
							m_fPathPointTimeout 	 = Time.time + m_path.m_pathPointMetaData[m_nNextPathPointIndex].m_fStopTime;
						}
						else
						{
							m_fPathPointTimeout 	 = float.PositiveInfinity;
						}
					}
				}	
				break;
			}
		}
	}

	// change the AI state and do all transition code
	public void ChangeFollowState(EFollowState eNewFollowState)
	{
		// exit current AI state
		switch(m_eFollowState)
		{
			case EFollowState.k_eNone:
			{
				break;
			}

			case EFollowState.k_eFollowPath:
			{
				break;
			}
		}
	
		// enter new AI state
		switch(eNewFollowState)
		{
			case EFollowState.k_eNone:
			{
				// if using navigate ai then get navigate ai to stop
				if(m_navigateAI)
				{
					m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
				}
				else
				{
					m_driveAI.ChangeDriveState(DriveAI.EDriveState.k_eNone);
				}
				break;
			}

			case EFollowState.k_eFollowPath:
			{
				// build a list of the path lengths as we go along segment to segment
				m_fPointPathDistances = new float[m_path.m_vPathPoints.Length];
				m_fPointPathDistances[0] = 0.0f;
				m_fPointPathDistances[0] = 0.0f;
				for(int i = 1; i<m_fPointPathDistances.Length; i++)
				{
					float fDistBetweenPoints = (m_path.m_vPathPoints[i] - m_path.m_vPathPoints[i-1]).magnitude;
					m_fPointPathDistances[i] = 0.0f;
					m_fPointPathDistances[i] = m_fPointPathDistances[i-1] + fDistBetweenPoints;
				}
							
				// init path stuff
				m_vStartPosition = transform.position;
				
				// if using navigate AI then set it up, else use drive ai directly
				if(m_navigateAI)
				{	
					m_navigateAI.m_vTargetPoint = m_path.m_vPathPoints[m_nNextPathPointIndex];
					m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eDriveToTarget);
				}
				else
				{
					m_driveAI.ChangeDriveState(DriveAI.EDriveState.k_eDriveToPoint);
				}
				break;
			}
		}

		// update state
		m_eFollowState = eNewFollowState;
	}
}
