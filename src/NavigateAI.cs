using UnityEngine;

[RequireComponent (typeof (DriveAI))]
public class NavigateAI : MonoBehaviour {
	//=================================================================================
	//  Constant Parameters
	//---------------------------------------------------------------------------------
	
	private const float			k_fReachPointDist = 10.0f;
	private const float			k_fJunctionSearchRadius = 150.0f;
	private const int			k_nLayerMaskCollision = (1 << 10);

	//=================================================================================
	//  Attributes
	//---------------------------------------------------------------------------------
	
	public Vector3				m_vTargetPoint;		//Point to drive towards
	
	//=================================================================================
	//  Private Member Data
	//---------------------------------------------------------------------------------
	
	private Transform			m_transform;
	private DriveAI				m_driveAI;			//This is used to drive the vehicle
	private ENavState			m_eNavState;
	private bool				m_bLineOfSight;
	private RoadAISection		m_closestRoadAISection;
	private Vector3				m_vRoadPoint;
	private RoadAIJunction		m_targetJunction;
	private RoadAIJunction		m_nextJunction;
	
	//=================================================================================
	//  Properties
	//---------------------------------------------------------------------------------

	public ENavState NavState
	{
		get { return m_eNavState; }
	}
	
	//=================================================================================
	//  MonoBehaviour Interface
	//---------------------------------------------------------------------------------

	void Awake()
	{
		m_transform = transform;
		m_driveAI = GetComponent <DriveAI>();
		
		//Quit early - if there's no DriveAI component
		if (m_driveAI == null)
		{
			Debug.Log ("ERROR: " + name + " has no DriveAI script so cannot drive - please add it now.");
			enabled = false;
			return;
		}
	}
	
	void Start()
	{
		//Quit early - if there's no LevelManager instance
		if (LevelManager.Get == null)
		{
			Debug.LogError("ERROR: " + name + " needs a LevelManager and none exists in the scene - please add one to the main camera now.");
			enabled = false;
			return;
		}
	}

	void Update()
	{
		//Skip when paused or when being controlled by a cutscene
		if ((Time.timeScale == 0.0f) || (LevelManager.Get.IsCutsceneControlling(gameObject)))
		{
			return;
		}
		
		//Skip when we've no active navigation
		if (m_eNavState == ENavState.k_eNone)
		{
			return;
		}
		
		//Update whether we have line of sight to target
		Vector3 vEyeHeight = new Vector3(0.0f, 0.5f, 0.0f);
		RaycastHit hitInfo;
		m_bLineOfSight = (Physics.Linecast(m_transform.position + vEyeHeight, m_vTargetPoint + vEyeHeight, out hitInfo, k_nLayerMaskCollision) == false);
		
		//Based on navigation state perform a relevant action
		switch (m_eNavState)
		{
			case ENavState.k_eDriveToTarget:
				m_driveAI.m_vDrivePoint = m_vTargetPoint;
				
				//If no line of sight then find road and drive towards it
				if (!m_bLineOfSight)
				{
					ChangeNavState(ENavState.k_eDriveToRoad);
				}
			break;
			
			case ENavState.k_eDriveToRoad:
				m_driveAI.m_vDrivePoint = m_vRoadPoint;
				
				//Check whether we've reached the road point
				Vector3 vToRoadPoint = m_vRoadPoint - m_transform.position;
				vToRoadPoint.y = 0.0f;
				if (vToRoadPoint.sqrMagnitude < (k_fReachPointDist * k_fReachPointDist))
				{
					//Get closest junction to target point
					m_targetJunction = LevelManager.Get.GetClosestJunction(m_vTargetPoint, k_fJunctionSearchRadius);
					if (m_targetJunction != null)
					{
						//Retrieve next junction in path towards target
						bool bDirection = m_closestRoadAISection.GetDriveDirection(m_transform.forward);
						m_nextJunction = m_closestRoadAISection.GetRouteNextJunction(m_targetJunction, bDirection, !bDirection);
						if (m_nextJunction != null)
						{
							//Drive towards road junction
							ChangeNavState(ENavState.k_eDriveToJunction);
						}
					}
				}
				
				//If we have line of sight then drive to target point
				if (m_bLineOfSight)
				{
					ChangeNavState(ENavState.k_eDriveToTarget);
				}
			break;
			
			case ENavState.k_eDriveToJunction:
				//Find closest junction to target point, each frame in case it is nearer to us
				m_targetJunction = LevelManager.Get.GetClosestJunction(m_vTargetPoint, k_fJunctionSearchRadius);
				if (m_nextJunction != null)
				{
					m_driveAI.m_vDrivePoint = m_nextJunction.transform.position;
					
					//Determine whether we've reached the next junction point
					Vector3 vDiff = m_nextJunction.transform.position - m_transform.position;
					if (vDiff.sqrMagnitude < (k_fReachPointDist * k_fReachPointDist))
					{
						//If we've reached target junction or can't get so closse then stop
						if ((m_nextJunction == m_targetJunction) || (m_targetJunction == null))
						{
							m_nextJunction = null;
						}
						else	//Retrieve next junction in path towards target
						{
							m_nextJunction = m_nextJunction.GetRouteNextJunction(m_targetJunction);
						}
					}
				}
				else	//No current road junction target
				{
					//Find closest junction to us
					RoadAIJunction vClosestToUs = LevelManager.Get.GetClosestJunction(m_transform.position, k_fJunctionSearchRadius);
					
					//Find the next junction to take us towards target point
					RoadAIJunction vNextJunction = null;
					if ((vClosestToUs != null) && (m_targetJunction != null))
					{
						vNextJunction = vClosestToUs.GetRouteNextJunction(m_targetJunction);
					}
					
					//Driving towards this new junction point
					if (vNextJunction != null && vNextJunction != vClosestToUs)
					{
						m_nextJunction = vNextJunction;
						m_driveAI.m_vDrivePoint = m_nextJunction.transform.position;
						m_driveAI.ChangeDriveState(DriveAI.EDriveState.k_eDriveToPoint);
					}
					else	//Stop driving
					{
						m_driveAI.ChangeDriveState(DriveAI.EDriveState.k_eNone);	
					}
				}
				
				//If we have line of sight then drive to target point
				if (m_bLineOfSight)
				{
					ChangeNavState(ENavState.k_eDriveToTarget);
				}
			break;
		}
	}
	
	//=================================================================================
	//  Public Methods
	//---------------------------------------------------------------------------------
	
	public void ChangeNavState(ENavState eNewNavState)
	{
		//Leave current navigation state
		switch (m_eNavState)
		{
			//Do nothing
			case ENavState.k_eNone:
			break;
			
			//Do nothing
			case ENavState.k_eDriveToTarget:
			break;
			
			//Do nothing
			case ENavState.k_eDriveToRoad:
			break;
			
			//Do nothing
			case ENavState.k_eDriveToJunction:
			break;
		}
	
		//Enter new navigation state
		switch (eNewNavState)
		{
			case ENavState.k_eNone:
				if (m_driveAI.DriveState != DriveAI.EDriveState.k_eDying)
				{
					m_driveAI.ChangeDriveState(DriveAI.EDriveState.k_eNone);
				}
			break;
			
			case ENavState.k_eDriveToTarget:
				m_driveAI.ChangeDriveState(DriveAI.EDriveState.k_eDriveToPoint);
			break;
			
			case ENavState.k_eDriveToRoad:
				m_nextJunction = LevelManager.Get.GetClosestJunction(m_transform.position, k_fJunctionSearchRadius);
				
				//No next road junction so go straight to target
				if (m_nextJunction == null)
				{
					ChangeNavState(ENavState.k_eDriveToTarget);
					return;
				}
	
				Vector3 vDiff = m_nextJunction.transform.position - m_transform.position;
				
				//Already close enough to go to first junction so skip to next stage
				if (vDiff.sqrMagnitude < (k_fReachPointDist * k_fReachPointDist))
				{
					ChangeNavState(ENavState.k_eDriveToJunction);
					return;
				}

				//Get road we're closest to
				m_closestRoadAISection = m_nextJunction.GetClosestRoad(m_transform.position, out m_vRoadPoint);
				
				//Couldn't find a road section to drive to so drive to target instead
				if (m_closestRoadAISection == null)
				{
					ChangeNavState(ENavState.k_eDriveToTarget);
					return;
				}
			break;
			
			case ENavState.k_eDriveToJunction:
			break;
			
		}
		
		//Update navigation state
		m_eNavState = eNewNavState;
	}
	
	//=================================================================================
	//  Enumerations
	//---------------------------------------------------------------------------------
	
	public enum		ENavState
	{
		//Not navigating
		k_eNone,
		
		//Drive directly towards target point - line of sight 
		k_eDriveToTarget,
		
		//Drive directly towards nearest road - no line of sight
		k_eDriveToRoad,
		
		//Drive towards journey between road junctions
		k_eDriveToJunction
	}
}
