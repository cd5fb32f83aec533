/*
 * Repaints the vertex colours of a hedge mesh around the player while the player is inside its
 * trigger, and switches the player's HedgeListener particles on and off. Entry shakes the camera,
 * caches this object's mesh arrays and paints at once through OnTriggerStay. Each later stay
 * paints again through UpdateMesh, which takes the player position from GetPlayerPosition in the
 * hedge's local space, the same space as the mesh vertices. The movement since the previous paint
 * tints the brush by direction, and exit turns the particles off.
 */
using UnityEngine;

//Attaches to each hedge type prefab in order to allow the player to plough through.

public class HedgeDamageController : MonoBehaviour 
{
	//Public:

	public float m_fBrushSize = 3.0f;
	public bool m_bPaintDirectionColours = true;
	public bool m_bSoftenBrush = true;

	public float m_fCameraShakeAmount = 0.05f;
	public float m_fCameraShakeDuration = 0.35f;

	//Privates:

	private Transform m_transform;
	private Mesh m_mesh;
	private Vector3[] m_vVertices;
	private Color32[] m_cColors32;			//Storage for the colors of the mesh.
	
	private bool m_bColorsHaveChanged = false;
	
	private Color32 m_cBrushColour = Color.green;
	
	private float m_fBrushSizeSqr;

	private Vector3 m_vBrushPositionLastFrame;
	private Vector3 m_vBrushPositionThisFrame;

	private bool m_bGotPlayerHedgeListener = false;
	private bool m_bNoPlayerHedgeListenerPresent = false;
	private HedgeListener m_PlayerHedgeListener;

	//---------------------------------------------------
	// MonoBehaviour Functions

	void Awake()
	{
		// When PlatformPowerIndex is 0 the hedge's collider is disabled, so it gets no trigger
		// callbacks and is never painted.
		if(GameManager.PlatformPowerIndex == 0)
		{
			this.enabled = false;
			this.collider.enabled = false;
		}
	}

	void Start()
	{
		m_transform = transform;

		m_fBrushSizeSqr = m_fBrushSize * m_fBrushSize;		//Calculate the squared distance so we avoid taking a square root when finding distances in the update call.
	}

	void OnTriggerEnter( Collider otherCollider )
	{
		switch(LayerMask.LayerToName(otherCollider.gameObject.layer))
		{	
			case "Player":
				DoCameraShake();
				break;
			default:
				break;
		}

		// Seeding the last position with the current one makes the first paint's movement zero, so
		// entering never retints the brush.
		m_vBrushPositionLastFrame = GetPlayerPosition();
		
		if(m_mesh == null)
		{
			// Reading MeshFilter.mesh gives this object its own mesh instance, so painting one
			// hedge leaves others that share the asset untouched.
			m_mesh 			= GetComponent<MeshFilter>().mesh;
			m_vVertices 	= m_mesh.vertices;
			m_cColors32 	= m_mesh.colors32;
		}

		OnTriggerStay(otherCollider);
	}
		
	void OnTriggerStay( Collider otherCollider )
	{
		GameObject attacker = otherCollider.gameObject;
		
		if(attacker.layer == Layers.Player)
		{
			// The lookup runs only until one flag is set; if the first player collider has no
			// HedgeListener, this hedge is never painted.
			if( (!m_bGotPlayerHedgeListener) && (!m_bNoPlayerHedgeListenerPresent) )
			{
				m_PlayerHedgeListener = attacker.GetComponent<HedgeListener>();
				
				if(!m_PlayerHedgeListener)
				{
					m_bNoPlayerHedgeListenerPresent = true;
				}
				else
				{
					m_bGotPlayerHedgeListener = true;
				}				
			}

			if(m_bGotPlayerHedgeListener)
			{
				m_PlayerHedgeListener.EmitHedgeParticles = true;

				UpdateMesh();
			}
		}
	}

	void OnTriggerExit( Collider otherCollider )
	{
		GameObject attacker = otherCollider.gameObject;

		if(attacker.layer == Layers.Player)
		{
			if(m_bGotPlayerHedgeListener)
			{
				m_PlayerHedgeListener.EmitHedgeParticles = false;
			}
		}
	}

	//---------------------------------------------------
	// Custom Functions

	void UpdateMesh()
	{
		Vector3 vHitPos = GetPlayerPosition();
		Vector3 vVelocityFromLast = vHitPos - m_vBrushPositionLastFrame;

		int nColours = m_cColors32.Length;

		for(int i=0; i<nColours; i++)
		{
			Vector3 distToVtxSquared = m_vVertices[i] - vHitPos;
			
			// Dropping height makes the brush a vertical cylinder.
			distToVtxSquared.y = 0.0f;
			
			float fSquareDist = distToVtxSquared.sqrMagnitude;

			if(fSquareDist < m_fBrushSizeSqr && m_cColors32[i].g <= 215)   //Somewhat ugly hack in place to prevent the brush bleeding through hedges that have been wholly damaged and are about to collapse
			{
				byte originalAlpha = m_cColors32[i].a;

				if(m_bPaintDirectionColours && vVelocityFromLast.sqrMagnitude > 0.04f)
				{
					Vector3 cap = -(vVelocityFromLast * 2.0f) + Vector3.one;
					cap *= 0.5f;
			
					m_cBrushColour = new Color(cap.x,
													1.0f,
													cap.z,
													1.0f);			//Prevent 2d hedge data from being overwritten.
				}

				//Check if we want a soft or hard brush.
				if(m_bSoftenBrush)
				{
					// The blend weight is squared distance over squared radius: with radius 3, a
					// vertex 1.5 away gets 0.25, so 75% brush colour, while vertices near the edge
					// keep almost their old colour.
					m_cColors32[i] = Color32.Lerp(m_cBrushColour, m_cColors32[i], fSquareDist/m_fBrushSizeSqr);
				}
				else
				{
					m_cColors32[i] = m_cBrushColour;
				}
				
				m_cColors32[i].a = originalAlpha;

				m_bColorsHaveChanged = true;
			}
		}

		if(m_bColorsHaveChanged)
		{
			m_mesh.colors32 = m_cColors32;
			m_bColorsHaveChanged = false;
		}

		m_vBrushPositionLastFrame = vHitPos;
	}

	Vector3 GetPlayerPosition()
	{
		if (LevelManager.Get)
		{
			GameObject player = LevelManager.GetPlayer1();

			if (player != null)
			{
				Vector3 vPos = player.transform.position;
				return m_transform.InverseTransformPoint(vPos);
			}
		}

		return Vector3.zero;
	}

	//-------------------------------------
	// Camera shake

	void DoCameraShake()
	{
		// No shake while a cutscene controls the player; both shakers get the same amount on all
		// three axes.
		if (LevelManager.Get.IsCutsceneControlling(LevelManager.GetPlayer1()))
		{
			return;
		}

		SimpleShakePosition posShake = LevelManager.GetCameraShakePosition();
		SimpleShakeRotation rotShake = LevelManager.GetCameraShakeRotation();

		Vector3 vShakeAmount = Vector3.one;
		vShakeAmount *= m_fCameraShakeAmount;

		if (posShake != null)
			posShake.Shake(vShakeAmount, m_fCameraShakeDuration);
		if (rotShake != null)
			rotShake.Shake(vShakeAmount, m_fCameraShakeDuration);
	}
}
