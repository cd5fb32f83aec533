using System;
using UnityEngine;


public class ChopperAI : MonoBehaviour, IAttackAI
{
    //
    // Properties
    //

    public GameObject GameObject
    {
        get { return m_gameObject; }
    }

    public Transform Target
    {
        get { return m_tTarget;}
        set
        {
            m_tTarget = value;
            if( m_tTarget != null )
                m_targetCarPhysics = m_tTarget.GetComponent<CarPhysics>();
            else
                m_targetCarPhysics = null;
        }
    }

    public ChopperAI.EAIState CurrentAIState
    {
        get{ return m_eCurrAIState;}
    }

    public ChopperAI.EAIState PreviousAIState
    {
        get{ return m_ePrevAIState;}
    }

    public float CurrentAIStateTime
    {
        get{ return m_fAIStateTime;}
    }
    
    public float CurrentAIStateEndTime
    {
        get{ return m_fAIStateEndTime;}
    }  

    public Vector3 ToTargetXZ
    {
        get { return m_vToTargetXZ;}
    }

    public float ToTargetXZSqr
    {
        get { return m_fToTargetXZSqr;}
    }

    public CarPhysics TargetCarPhysics
    {
        get { return m_targetCarPhysics;}
    }

    // IAttackAI

    public bool IsSignallingAttack
    {
        get { return false;}
    }
    
    public float TimeSignallingAttack
    {
        get { return 0f;}
    }
    
    public bool DebugEnabled
    {
        get { return false;}
        set { ;}
    }	

    //
    // Methods
    //

    void Awake()
    {
        // Store local components.
        m_transform = transform;
        m_gameObject = gameObject;
        m_gameObject.layer = 2;
        
        m_capsuleCollider = collider as CapsuleCollider;
        
        m_carPhysics = GetComponent<CarPhysics>();
        if( m_carPhysics == null )
        {
            Debug.LogError( name + " has no CarPhysics script so cannot move!");

            // Disable UpdateAI method.
            enabled = false;
            return;
        }

        m_carPhysics.m_bAngleBasedSteering = true;
        m_carPhysics.m_bProportionalSteering = false;
        
        m_vTargetPosBuffer = new Vector3[ k_nTargetPosBufferSize ];
    }

    void Start()
    {
        CreateMissilePools();

        CreateCameraMarkerListener();

        if( ParticleSystemCache.IsValid )
            m_nMissileParticlePoolHashCode = ParticleSystemCache.Get.GetPoolHashCode( m_sMissileParticleName );
    }

    void CreateMissilePools()
    {
        if( m_tMissileLaunchers != null )
        {
            m_nNumMissileLaunchers = m_tMissileLaunchers.Length;
            if( m_nNumMissileLaunchers > 0 )
            {
                m_oMissilesRoot = new GameObject( m_gameObject.name + "_Missiles" );
                m_oMissilesRoot.transform.position = Vector3.zero;
                m_oMissilesRoot.transform.rotation = Quaternion.identity;

                // Create pool of missiles.
                if( !string.IsNullOrEmpty( m_sMissilePrefabName ) )
                {
                    int nPoolSize = m_nNumMissileLaunchers * m_nMissileLauncherCapacity;
                    CreateMissilePool( m_sMissilePrefabName, nPoolSize, m_oMissilesRoot, ref m_oMissiles ); 
                }
            }
        }
    }

    void CreateMissilePool( string sPrefabName, int nPoolSize, GameObject oParent, ref GameObject[] oInstances )
    {
        GameObject oPrefab = Resources.Load( sPrefabName, typeof( GameObject ) ) as GameObject;
        if( oPrefab != null )
        {
            oInstances = new GameObject[ nPoolSize ];
            if( oInstances != null )
            {
                for( int nInstance = 0; nInstance < nPoolSize; nInstance++ )
                {
                    GameObject instance = Instantiate( oPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
                    if( instance != null )
                    {
                        instance.transform.parent = oParent.transform;
                        
                        GameObjectRestoreBehaviour.SaveObjectState( instance );

                        instance.SetActive( false );
                    }
                    
                    oInstances[ nInstance ] = instance;                                        
                }
            }
        }
    }

    void CreateCameraMarkerListener()
    {
        // Create a game object to overlap with the camera offset markers so this vehicle 
        // can recognise when it needs to buzz off and fly away.
        m_cameraOffsetMarkerObject = new GameObject( "CameraOffsetMarkerListener" );
        m_cameraOffsetMarkerObject.transform.parent = m_transform;
        m_cameraOffsetMarkerObject.transform.localPosition = Vector3.zero;
        m_cameraOffsetMarkerObject.layer = 30;
        
        // Add components so the game object can have a trigger connection to camera row markers.
        Rigidbody rigidBody = m_cameraOffsetMarkerObject.AddComponent<Rigidbody>();
        rigidBody.isKinematic = true;
        
        CapsuleCollider triggerCapsule = m_cameraOffsetMarkerObject.AddComponent<CapsuleCollider>();
        triggerCapsule.height = m_capsuleCollider.height;
        triggerCapsule.radius = m_capsuleCollider.radius;
        triggerCapsule.isTrigger = true;
        triggerCapsule.direction = 2;
        
        // Add a behaviour that listens to overlaps with camera offset markers.
        m_cameraOffsetMarkerListener = m_cameraOffsetMarkerObject.AddComponent<CameraOffsetMarkerListener>();
    }

    void Update()
    {
        // Skip update when the game logic is paused (timescale set to 0), or controlled by a cutscene.
        if( Time.timeScale == 0f ||
            LevelManager.Get.IsCutsceneControlling( m_gameObject ) )
            return;

        if( m_eCurrAIState != EAIState.k_eNone )
        {
            // Update the AI if a target has been set.
            if( m_carPhysics.IsAlive && m_tTarget != null )
            {
                UpdateTargetDetails();

                UpdateCameraOffsetMarkerListener();

                // Buzz off if target is dead.
                if( !m_targetCarPhysics.IsAlive )
                    ChangeAIState( EAIState.k_eBuzzOff );
            }
            else
            {
                ChangeAIState( EAIState.k_eNone );
            }
        }
        
        OnAIStateUpdate();
    } 

    void UpdateTargetDetails()
    {
        int nCurrentTargetPosIndex = m_nTargetPosCount % k_nTargetPosBufferSize;
        m_vTargetPosBuffer[ nCurrentTargetPosIndex ] = m_tTarget.position;

        if( m_eCurrAIState == EAIState.k_eChase )
        {
            if( m_fChaseDisplacementTimer > 0f )
            {
                m_fChaseDisplacementTimer -= Time.deltaTime;
                if( m_fChaseDisplacementTimer <= 0f )
                    m_fChaseDisplacement = UnityEngine.Random.Range( -k_fMaxChaseDisplacement, k_fMaxChaseDisplacement );
            }
            else
            {
                m_fChaseDisplacementTimer = UnityEngine.Random.Range( k_fMinChaseDisplacementTime, k_fMaxChaseDisplacementTime );
            }

            m_vTargetPosBuffer[ nCurrentTargetPosIndex ] += m_tTarget.right * m_fChaseDisplacement;
        }

        m_nTargetPosCount++;
        if( m_nTargetPosCount >= k_nTargetPosBufferSize )
        {
            // Sum up entries in buffer.
            Vector3 vTarget = Vector3.zero;
            for( int i = 0; i < k_nTargetPosBufferSize; i++ )
            {
                int nIndex = (nCurrentTargetPosIndex + i)%k_nTargetPosBufferSize;
                vTarget += m_vTargetPosBuffer[ nIndex ];
            }
            
            // Calculate average.
            m_vTargetPos = vTarget / k_nTargetPosBufferSize;
        }

        // Record distance to target.
        m_vToTargetXZ = m_vTargetPos - m_transform.position;
        m_vToTargetXZ.y = 0f;
        m_fToTargetXZSqr = m_vToTargetXZ.sqrMagnitude;
    }

    void UpdateCameraOffsetMarkerListener()
    {
        // Slip correct the position of the offset detector along the height axis.
        if( m_cameraOffsetMarkerObject != null && m_cameraOffsetMarkerObject.activeSelf )
        {
            Vector3 vPos = Vector3.zero;
            float fDriveHeight = LevelManager.GetDriveHeight( true );
            vPos.y = -( m_transform.position.y - (fDriveHeight + m_capsuleCollider.radius) );
            m_cameraOffsetMarkerObject.transform.localPosition = vPos;
        
            // Buzz off if helicopter has reached outer camera bounds.
            if( m_cameraOffsetMarkerListener.OverlappingCameraOffsetMarker )
                ChangeAIState( EAIState.k_eBuzzOff );
        }
    }

    void ResetTargetPosition()
    {
        m_nTargetPosCount = 0;
        if( m_tTarget != null )
            m_vTargetPos = m_tTarget.position;
        else
            m_vTargetPos = Vector3.zero;

        if( m_eCurrAIState == EAIState.k_eChase )
            ResetChaseDisplacement();
    }
    
    void ResetChaseDisplacement()
    {
        m_fChaseDisplacement = 0f;
        m_fChaseDisplacementTimer = k_fMaxChaseDisplacementTime;
    }

    void OnTriggerEnter( Collider trigger )
    {
        OnTriggerResponse( trigger );
    }
    
    void OnTriggerStay( Collider trigger )
    {
        OnTriggerResponse( trigger );
    }

    void OnTriggerResponse( Collider trigger )
    {
        ;
    }
    
    public void OnSpawned( int nAttackerNo, Transform tTarget )
    {
        ChangeAIState( EAIState.k_eNone );

        if( tTarget != null )
        {                
            Target = tTarget;

            ResetTargetPosition();
            UpdateTargetDetails();
        
            m_carPhysics.Revive( 100 );
            
            if( m_nSpawnCounter++ == 0 )
            {
                // Always show up on screen on first spawning.
                ChangeAIState( EAIState.k_eChase );
            }
            else
            {
                // Give a 20% chance of buzzing over the player's head.
                if( UnityEngine.Random.Range( 1f, 100f ) < k_fBuzzOverPickPercentage )
                    ChangeAIState( EAIState.k_eBuzzOver );
                else
                    ChangeAIState( EAIState.k_eChase );
            }

            // Detach from ground.
            m_carPhysics.GroundDetectionEnabled = false;
        }
        else
        {
            Target = null;
        }
    }

    public void OnRespawned()
    {
        if( m_tTarget != null )
        {
            ResetTargetPosition();
            UpdateTargetDetails();
            
            m_fMissileTimer = 0f;
            m_bMissileFiringCanStart = false;
        }
        else
        {
            ChangeAIState( EAIState.k_eNone );
        }
    }
    
    public void OnPlayerVehicleSwap( GameObject oPlayer )
    {
        if( m_tTarget != null )
        {
            bool bTargetDeadBeforeSwap = false;
            CarPhysics oldTargetCarPhysics = m_tTarget.GetComponent<CarPhysics>();
            if( oldTargetCarPhysics != null )
                bTargetDeadBeforeSwap = !oldTargetCarPhysics.IsAlive;
            
            // Switch to new target.
            Target = oPlayer.transform;
            
            if( m_tTarget != null )
            {
                if( m_carPhysics.IsAlive && m_eCurrAIState != EAIState.k_eNone )
                {
                    if( m_targetCarPhysics.IsLandVehicle )
                    {
                        // Only buzz off if swapping from land to land after being smashed up.
                        bool bLandToLand = ( VehicleSwapManager.Get.VehicleType == VehicleSwapManager.EVehicleType.k_eCopCar ); 
                        if( bTargetDeadBeforeSwap && bLandToLand )
                            ChangeAIState( EAIState.k_eBuzzOff );
                    }
                    else
                    {
                        ChangeAIState( EAIState.k_eBuzzOff );
                    }
                }
            }
            else
            {
                ChangeAIState( EAIState.k_eBuzzOff );
            }
        }
    }
    
    public void OnApproachSlotInvalidated(){;}
    public void OnAttackSlotInvalidated(){;}

    public bool IsWaitingToEngage( int nWaitingCount )
    {
        return false;
    }

    public bool IsReadyForRespawning( int nWaitingCount )
    {
        // Only respawn if it's okay to do so.
        if( m_gameObject.activeSelf &&
            m_carPhysics.IsAlive && 
            m_eCurrAIState == EAIState.k_eChase )
        {
            if( m_bMissileComplimentFired )
            {
                // Do not respawn once all missiles fired.
                return false;
            }

            return   m_carPhysics.IsOffScreen &&
                     m_carPhysics.TimeOffScreen > k_fRespawnCriteriaTimeOffscreen;
        }
        return false;
    }

    public bool IsReadyToBeDeactivated()
    {
        if( m_gameObject.activeSelf )
        {
            bool bAllow = false;
            if( m_carPhysics.IsAlive )
            {
                // Allow override if off screen flying away for a few seconds.
                if( m_eCurrAIState == EAIState.k_eNone )
                    bAllow = true;
            }
            else
            {
                // Mop up any stragglers that died some time ago.
                if( Time.time - m_carPhysics.TimeOfDeath > k_fInactiveCriteriaTimeDead )
                    bAllow = true;
            }
            
            // Only deactivate if it's okay to do so.
            if( bAllow && m_carPhysics.IsOffScreen && m_carPhysics.TimeOffScreen > k_fInactiveCriteriaTimeOffscreen )
           	    return true;
        }
        return false;
    }

    void FireMissiles()
    {
        // Skip if firing or pool is disabled.
        if( !m_bFireMissiles || m_oMissiles == null )
            return;

        // Determine whether missile firing can start.
        if( !m_bMissileFiringCanStart )
        {
            switch( m_eFiringType )
            {
            case EFiringType.k_eOnceVisible:
                if( AIUtilities.IsPointOnScreen( m_transform.position ) )
                   m_bMissileFiringCanStart = true;
                break;

            case EFiringType.k_eOnlyOnScreen:
                if( m_carPhysics.IsOnScreen )
                   m_bMissileFiringCanStart = true;
                break;
            }
        }
        
        // Fire missiles in a round robin manner.
        if( m_bMissileFiringCanStart )
        {
            m_fMissileTimer -= Time.deltaTime;
            if( m_fMissileTimer <= 0f )
            {
                // Determine whether it's okay to fire.
                if( m_eFiringType == EFiringType.k_eOnlyOnScreen && !m_carPhysics.IsOnScreen )
                    return;

                // Fire missiles from all launchers, one missile per launcher at a time.                
                FireMissile();
                
                // Next missile and launcher index.
                if( ++m_nMissileLauncherIndex == m_nNumMissileLaunchers )
                {
                    // Next set of out of bank missiles out of bank.
                    m_nMissileLauncherIndex = 0;
                    if( ++m_nMissileIndex == m_nMissileLauncherCapacity )
                        m_bMissileComplimentFired = true;
                }
                
                // Delay next firing.
                m_fMissileTimer = m_fMissileFrequency;
            }
        }        
    }
    
    void ResetFiring()
    {
        m_nMissileIndex = 0;
        m_nMissileLauncherIndex = 0;
        m_fMissileTimer = 0f;
        m_fMissileLastFiredTime = 0f;
        m_bMissileFiringCanStart = false;
        m_bMissileComplimentFired = false;
    }
    
    void FireMissile()
    {
        // Determine index of missile in pool.
        if( m_oMissiles != null )
        {
            int nMissile = m_nMissileLauncherIndex * m_nMissileLauncherCapacity + m_nMissileIndex;
            GameObject oMissile = m_oMissiles[ nMissile ];
            if( oMissile != null )
            {
                ProjectileController projectile = oMissile.GetComponent<ProjectileController>();
                if( projectile != null )
                {
                    // Fire from next available missile launcher.
                    Transform tMissileLauncher = m_tMissileLaunchers[ m_nMissileLauncherIndex ];
                    
                    // Reactivate if using missile from the pool.
                    if( oMissile.activeSelf )
                        oMissile.SetActive( false );
                    
                    // Activate missile.
                    oMissile.SetActive( true );
                    GameObjectRestoreBehaviour.RestoreObjectState( oMissile );
                    
                    Vector3 vStartPosition = tMissileLauncher.position;
                    Quaternion qStartRotation = tMissileLauncher.rotation;
                    
                    // Determine target position to fire at.
                    Vector3 vTargetPosition = DetermineTargetPosition( tMissileLauncher, projectile );
                    
                    // Fire missile.
                    projectile.FireWithTimedSeeking( 
                         m_transform,
                         vStartPosition,
                         qStartRotation,
                         vTargetPosition, 
                         m_fMissileMoveSpeed,
                         m_fMissileTurnSpeed,
                         m_fMissileImpactTime );

                    // Play particles on missile launcher.
                    if( ParticleSystemCache.IsValid && m_nMissileParticlePoolHashCode != -1 )
                    {
                        ParticleSystemCache.Get.Play( m_nMissileParticlePoolHashCode,
                                                      tMissileLauncher,
                                                      Vector3.zero, 
                                                      Quaternion.identity );
                    }
                    
                    // Play spawning sound.
                    AudioManager.Get.PlaySound3d( AudioManager.SoundType.k_eChopperMissile, vStartPosition, 0f );
                    
                    // Record time of last firing.
                    m_fMissileLastFiredTime = Time.time;
                }
            }
        }
    }
    
    Vector3 DetermineTargetPosition( Transform tMissileLauncher, ProjectileController projectileController )
    {
        // Simple.
        Vector3 vMissileTarget = SimplePredictTargetPosition();
           
        // Less simplistic.
        Vector3 vOnRoadPrediction = Vector3.zero;
        if( PredictTargetPositionOnRoadNetwork( ref vOnRoadPrediction ) )
            vMissileTarget = vOnRoadPrediction;
        
        // Displace intended target position a little so it's not always firing down the road.
        DisplaceMissileTargetPosition( ref vMissileTarget );
        
        return vMissileTarget;
    }
    
    Vector3 SimplePredictTargetPosition()
    {
        // Determine distance target will have travelled by time missile has reached it travelling at top speed.
        float fDistance = m_targetCarPhysics.m_fTopSpeed * m_fMissileImpactTime;
        
        // Aim at regularly along its current heading (matching UFO logic).
        Vector3 vMissileTarget = m_tTarget.position + (m_tTarget.forward * fDistance);
        
        return vMissileTarget;
    }
    
    bool PredictTargetPositionOnRoadNetwork( ref Vector3 vMissileTarget )
    {
        if( TileRandomiser.Exists )
        {
            // Acquire current tile.
            TrackTile tileCurrent = TileRandomiser.Get.CurrentTile;
            
            // Ensure current tile exists and has road sections.
            if( tileCurrent != null && tileCurrent.NumRoadSections > 0 )
            {
                // Look for the nearest road AI section.
                RoadAISection aiSectionClosest = null;
                float fClosestDistance = float.MaxValue;
                foreach( RoadAISection aiSection in tileCurrent.RoadSections )
                {
                    if( aiSection != null )
                    {
                        // Determine distance from target to road AI section.
                        Vector3 vToAISectionCenter = aiSection.transform.position - m_tTarget.position;
                        float fSqrDistanceToAISection = vToAISectionCenter.sqrMagnitude;
                        
                        // Is it the closest road section so far?
                        if( fSqrDistanceToAISection < fClosestDistance )
                        {
                            fClosestDistance = fSqrDistanceToAISection;
                            aiSectionClosest = aiSection;
                        }
                    }
                }
                
                // Check that we found a reasonable AI road section.
                if( aiSectionClosest != null )
                {
                    // Accumulate distance along road network.
                    float fDistanceAccumulated = 0f;
                    float fLeg = 0f;
                    
                    // Determine drive direction.
                    bool bDriveFroward = aiSectionClosest.GetDriveDirection( m_tTarget.forward );
                    
                    // Determine max distance along network.
                    float fMaxDistance = m_targetCarPhysics.m_fTopSpeed * m_fMissileImpactTime;
                    
                    // Determine target's relationship with the AI section's ends.
                    float fLengthFactor = aiSectionClosest.GetLengthFactor( m_tTarget.position, bDriveFroward );
                    
                    if( fLengthFactor <= 1f )
                    {
                        // Determine offset to start AI section's end (in local space).
                        Vector3 vToEnd;
                        aiSectionClosest.GetEndVector( bDriveFroward, out vToEnd );
                        
                        // Determine length of AI section.
                        float fSectionLength = aiSectionClosest.GetLength();
                        
                        // Is the target behind the start of the AI section, in which case the prediction
                        // will randomly turn into the previous AI road section that's linked?
                        if( fLengthFactor < -1f )
                        {
                            // Calculate displacement target has travelled back (within 0 and 1 for non-junctions).
                            float new_fLegDistance = Mathf.Abs( fLengthFactor + 1f ) * fSectionLength;
                            fLeg = Mathf.Min( new_fLegDistance, fMaxDistance - fDistanceAccumulated );
                            
                            // Keeping drive direction, set target position and amount along AI road section.
                            vMissileTarget = aiSectionClosest.transform.position - vToEnd;
                            
                            // Accumulate distance.
                            fDistanceAccumulated += fLeg;
                            
                            // Prevent range check failures when fLengthFactor is well below -1f (e.g., -6f).
                            fLengthFactor = Mathf.Clamp( fLengthFactor, -1f, 1f );
                        }
                        
                        if( fDistanceAccumulated < fMaxDistance )
                        {
                            // Predict near end of AI road section.
                            float fFromCenterDistance = fSectionLength * 0.5f;
                            float fScaledLengthFactor = fLengthFactor + 1f;
                            float fLegDistance = fFromCenterDistance * (2f - fScaledLengthFactor);
                            
                            // Create a near end target position.
                            Vector3 vNearEndTargetPosition = aiSectionClosest.transform.position + vToEnd;
                            fLeg = Mathf.Min( fLegDistance, fMaxDistance - fDistanceAccumulated );
                            vMissileTarget = vNearEndTargetPosition - ( vToEnd.normalized * ( fLegDistance - fLeg ) );
                            
                            // Accumulate distance.
                            fDistanceAccumulated += fLeg;
                        }
                    }
                    
                    if( fDistanceAccumulated < fMaxDistance )
                    {
                        // Don't predict beyond the bounds of TrackTile.
                        Vector3 vLastTargetPosition = Vector3.zero;
                        
                        // Start with closest AI road section.
                        RoadAISection aiSectionCurrent = aiSectionClosest;
                        while( true )
                        {
                            // Determine offset to start of AI section end (in local space).
                            Vector3 vStartToEnd;
                            aiSectionCurrent.GetEndVector( bDriveFroward, out vStartToEnd );

                            // Determine distance to end of road section.
                            Vector3 vTargetEndPosition = aiSectionCurrent.transform.position - vStartToEnd;
                            if( aiSectionCurrent != aiSectionClosest )
                            {
                                // Determine direction to target position from previous position.
                                Vector3 vToTargetEndPosition = vTargetEndPosition - vLastTargetPosition;
                                
                                float fSqrDistanceToEndPosition = vToTargetEndPosition.magnitude;
                                
                                fLeg = Mathf.Min( fSqrDistanceToEndPosition, fMaxDistance - fDistanceAccumulated );
                                
                                // Set target predicted position.
                                vMissileTarget = vLastTargetPosition + ( vToTargetEndPosition.normalized * fLeg ); 
                                
                                // Accumulate distance.
                                fDistanceAccumulated += fLeg;
                                
                                if( fDistanceAccumulated < fMaxDistance )
                                {
                                    // Determine new branch section's length.
                                    float fSectionLength = aiSectionCurrent.GetLength();
                                    
                                    // Set target predicted position.
                                    fLeg = Mathf.Min( fSectionLength, fMaxDistance - fDistanceAccumulated );
                                    vMissileTarget = vTargetEndPosition + ( vStartToEnd.normalized * fLeg ); 
                                    
                                    // Accumulate distance.
                                    fDistanceAccumulated += fLeg;
                                }
                                
                                // Move to next target position.
                                vLastTargetPosition = aiSectionCurrent.transform.position + vStartToEnd;
                            }
                            else
                            {
                                // Move to next target position.
                                vLastTargetPosition = aiSectionCurrent.transform.position + vStartToEnd;
                            }
    
                            if( fDistanceAccumulated < fMaxDistance )
                            {
                                // Identify linked AI junctions at both end of last AI section.
                                RoadAIJunction[] linkedjunctions = ( bDriveFroward ) 
                                    ? aiSectionCurrent.m_positiveEndJunctions
                                    : aiSectionCurrent.m_negativeEndJunctions;
                                    
                                if( linkedjunctions != null )
                                {
                                    // Determine link with minimum displacement.
                                    int nJunctionIndex = -1;
                                    int nSectionIndex = -1;
                                    float fMinimumDisplacement = -1f;
                                    Vector3 vNormalizedStartToEnd = vStartToEnd.normalized;
                                    for( int i = 0, iMax = linkedjunctions.Length; i < iMax; i++ )
                                    {
                                        RoadAIJunction currentJunction = linkedjunctions[ i ];
                                        if( currentJunction != null && currentJunction.m_linkedRoadSections != null )
                                        {
                                            int nNumLinkedSections = currentJunction.m_linkedRoadSections.Length;
                                            if( nNumLinkedSections > 0 )
                                            {
                                                for( int nLinkedSection = 0; nLinkedSection < nNumLinkedSections; nLinkedSection++ )
                                                {
                                                    // Calculate dot product between end/forward vector from this junction.
                                                    RoadAISection aiLinkedSection = currentJunction.m_linkedRoadSections[ nLinkedSection ];
                                                    if( aiLinkedSection != null )
                                                    {
                                                        // Initial displacement is calculated from target case/non-target case.
                                                        float fDisplacement = Vector3.Dot( vNormalizedStartToEnd, aiLinkedSection.GetForwardNormal() );
                                                        if( currentJunction.m_bLinkedRoadEnds[ nLinkedSection ] )
                                                            fDisplacement = -fDisplacement;

                                                        // First pass - choose linked AI road section that either has the maximum displacment or is behind.
                                                        if( fDisplacement >= fMinimumDisplacement )
                                                        {
                                                            fMinimumDisplacement = fDisplacement;
                                                            nSectionIndex = nLinkedSection;
                                                            nJunctionIndex = i;
                                                        }
                                                        // Secondary pass - in very rare cases no AI roads are returned when trying to predict past a junction, so add some anarchy using chance.
                                                        else if( Mathf.Abs( fDisplacement ) < 0.075f && UnityEngine.Random.Range( 1f, 100f ) < k_fTargetLeftRightTurnsPercentage )
                                                        {
                                                            fMinimumDisplacement = fDisplacement;
                                                            nSectionIndex = nLinkedSection;
                                                            nJunctionIndex = i;
                                                        }                                                                
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    
                                    // Determine whether a linked AI section was found.    
                                    if( nJunctionIndex != -1 )
                                    {
                                        // Switch junction with highest display with the incoming AI section's normal.
                                        RoadAIJunction aiJunction = linkedjunctions[ nJunctionIndex ];
                                        if( nSectionIndex != -1 )
                                        {
                                            // Progress to next AI road section.
                                            aiSectionCurrent = aiJunction.m_linkedRoadSections[ nSectionIndex ];
                                            continue;
                                        }
                                    }
                                    break; // Break if no AI road section is available for linkage.
                                }
                                break; // Break if the AI road section has no junction links. 
                            }
                            break; // Break if helicopter can't travel the distance of the longest road section. 
                        }
                    }
                    return true;
                }
            }
        }
        return false;
    }

    void DisplaceMissileTargetPosition( ref Vector3 vMissileTargetPosition )
    {
        Vector2 v2DisplacementVector = UnityEngine.Random.insideUnitCircle * 7.5f;
        if( Mathf.Abs( v2DisplacementVector.x ) < 1.5f )
            v2DisplacementVector.x = 1.5f * Mathf.Sign( v2DisplacementVector.x );

        if( Mathf.Abs( v2DisplacementVector.y ) < 1.5f )
            v2DisplacementVector.y = 1.5f * Mathf.Sign( v2DisplacementVector.y );
        
        Vector3 vDisplacment = new Vector3( v2DisplacementVector.x, 0f, v2DisplacementVector.y );
        vMissileTargetPosition += vDisplacment;
    }

    void UpdateTargetAndThrottle( EAIState eAIState )
    {
        // Determine target/player throttle.
        float fTargetThrottle = 0f;
        if( m_carPhysics != null && m_targetCarPhysics != null )
        {
            float fTargetSpeed = m_targetCarPhysics.m_fSpeed;
            fTargetThrottle = fTargetSpeed / m_carPhysics.m_fTopSpeed;
        }
    
        m_vFlyTarget = m_transform.position;
        m_fFlyThrottle = 0f;
        switch( eAIState )
        {
        case EAIState.k_eNone:
            // Cancel movement.
            m_carPhysics.Halt();
            break;
        
        case EAIState.k_eChase:
            {
                m_vFlyTarget = m_vTargetPos;
                m_fFlyThrottle = fTargetThrottle;
            
                // Adjust or restore speed to match the player's.
                // Determine throttle adjust for when closing in on target.
                Vector3 vToTarget = m_vFlyTarget - m_transform.position;
                vToTarget.y = 0f;
                float fDistanceToTarget = vToTarget.magnitude;
                if( fDistanceToTarget > k_fMinTargetDistance + k_fFullThrottleDistance )
                {
                    m_fFlyThrottle = k_fFullThrottleThrottle;
                }
                else
                {
                    if( fDistanceToTarget < k_fMinTargetDistance )
                    {
                       float fDistanceFactor = Mathf.Sqrt( fDistanceToTarget / k_fMinTargetDistance );
                       m_fFlyThrottle *= ( 1f - ( (1f - k_fBackoffThrottle) * ( 1f - fDistanceFactor ) ) );
                    } 
                    else
                    {
                        float fNormalizedDistance = ( fDistanceToTarget - k_fMinTargetDistance ) / k_fFullThrottleDistance;
                        m_fFlyThrottle += ( k_fFullThrottleThrottle - m_fFlyThrottle ) * Mathf.Sqrt( Mathf.Min( fNormalizedDistance, 1f ) );
                    }
                }
            }
            break;

        case EAIState.k_eBuzzOff:
            m_vFlyTarget = m_vBuzzOffTarget;
            m_fFlyThrottle = 1f;
            break;

        case EAIState.k_eBuzzOver:
            {
                // Steer toward point on top and point in line with existing heading.
                Vector3 vFlyTarget = Vector3.Lerp( m_vScreenWorldBounds[ (m_nScreenEdgeIndex + 2)%4 ], 
                                                   m_vScreenWorldBounds[ (m_nScreenEdgeIndex + 3)%4 ], 
                                                m_fScreenWorldEdgeDistance );
                Vector3 vAheadOffset = ( vFlyTarget - m_transform.position ).normalized;
                m_vFlyTarget = m_transform.position + ( vAheadOffset * k_fSteeringTargetOffset );
                m_fFlyThrottle = 1f;
            }
            break;
        }
        
        // Determine angle toward target, or no turn.
        float fToTargetAngle = 0f;
        if( m_fFlyThrottle > 0.1f )
        {
            // Turn left/right by determining angle between front vector and direction from 
            // aircraft (this) to flight target.
            
            Vector3 vToTarget = m_vFlyTarget - m_transform.position;
            vToTarget.y = 0f;
            
            Quaternion qStartRotation = m_transform.rotation;
            Quaternion qEndRotation = Quaternion.LookRotation( vToTarget, Vector3.up );
            float fRotationDifference = Quaternion.Angle( qStartRotation, qEndRotation );
        
            float fLeftRightDot = Vector3.Cross( m_transform.forward, vToTarget ).y;
            if( fLeftRightDot < 0f )
                fRotationDifference = -fRotationDifference;
                
            fToTargetAngle = fRotationDifference;
        }
        else
        {
            m_fFlyThrottle = 0f;
        }
        
        // Back to CarPhysics.
        m_carPhysics.SetControls( m_fFlyThrottle, fToTargetAngle, false );
    }
    
    void DetermineBuzzOffTarget()
    {
        // Buzz off to 180 degree in a beyond world width (width of camera/tile) at a random height.
        float fWorldWidth = 250f;
        if( TileRandomiser.Exists )
        {
            TrackTile currentTile = TileRandomiser.Get.CurrentTile;
            if( currentTile != null )
                fWorldWidth = Mathf.Max( currentTile.Width, currentTile.Height );
        }
        
        // Determine random height.
        float fFlyHeight = LevelManager.GetFlyHeight();
        
        // Pick random angle from -157.5/+157.5 degree buzz off (essentialy from eithet top-left or top-right ending up behind helicopter).
        float fBuzzOffAngle = UnityEngine.Random.Range( -k_fMaxBuzzOffAngle, k_fMaxBuzzOffAngle );
        if( Mathf.Abs( fBuzzOffAngle ) < k_fMinBuzzOffAngle )
           fBuzzOffAngle = k_fMinBuzzOffAngle * Mathf.Sign( fBuzzOffAngle );
        
        // Determine horizontal direction from rotataion angle and forward direction.
        Vector3 vBuzzOffDirection = Quaternion.Euler( 0f, fBuzzOffAngle, 0f ) * m_transform.forward;
        
        // Determine buzz off target in world space at random height outside world bounds.
        m_vBuzzOffTarget = m_transform.position + ( vBuzzOffDirection.normalized * fWorldWidth );
        m_vBuzzOffTarget.y = UnityEngine.Random.Range( fFlyHeight * 1.5f, fFlyHeight * 2.5f );
    }
    
    void CalculateScreenWorldBounds()
    {
        // Determine screen corners.
        int nScreenWidth = Screen.width;
        int nScreenHeight = Screen.height;
        Camera gameCamera = LevelManager.GetCamera();
        Vector3 vCameraPosition = LevelManager.GetCameraTransform().position;
        
        // Generate screen bounds in world space.
        // Corner arrangement is: bottom-left, top-left, top-right, bottom-right.
        m_vScreenWorldBounds[0] = gameCamera.ScreenToWorldPoint( new Vector3( 0f, 0f, gameCamera.nearClipPlane ) );
        m_vScreenWorldBounds[1] = gameCamera.ScreenToWorldPoint( new Vector3( 0f, nScreenHeight, gameCamera.nearClipPlane ) );
        m_vScreenWorldBounds[2] = gameCamera.ScreenToWorldPoint( new Vector3( nScreenWidth, nScreenHeight, gameCamera.nearClipPlane ) );
        m_vScreenWorldBounds[3] = gameCamera.ScreenToWorldPoint( new Vector3( nScreenWidth, 0f, gameCamera.nearClipPlane ) );
        
        // Adjust nearest points out to fy plane so the top part of the board lies on the fly plane.
        float fFlyHeight = LevelManager.GetFlyHeight();
        for( int i = 0; i < 4; i++ )
        {
            Vector3 vToScreenWorldBounds = m_vScreenWorldBounds[ i ] - vCameraPosition;
            Vector3 vDirection = vToScreenWorldBounds.normalized;
            
            if( vDirection.y != 0f )
                m_vScreenWorldBounds[ i ] += vDirection * ( ( m_vScreenWorldBounds[ i ].y - fFlyHeight ) / Mathf.Abs( vDirection.y ) );
        }
        
        if( m_nScreenEdgeIndex != -1 )
        {
            // Offset points a random distance off screen within range *1.5 to *2.5 (randomness used in determining exit point in the Update method).
            Vector3 vTopLeftToTopRight = m_vScreenWorldBounds[ 1 ] - m_vScreenWorldBounds[ 0 ];
            Vector3 vBottomLeftToBottomRight = m_vScreenWorldBounds[ 2 ] - m_vScreenWorldBounds[ 3 ];
    
            // Bounce around the screen.        
            m_vScreenWorldBounds[ 1 ] = m_vScreenWorldBounds[ 1 ] + ( vTopLeftToTopRight.normalized  * ( vTopLeftToTopRight.magnitude * 2f) );
            m_vScreenWorldBounds[ 2 ] = m_vScreenWorldBounds[ 2 ] + ( vBottomLeftToBottomRight.normalized  * ( vBottomLeftToBottomRight.magnitude * 2f) );
        }
    }

    void DetermineBuzzOverTrajectory()
    {
        // Choice of entry/exit points at end of section along and across screen.
        float fScreenWorldMinEdgeDistance = 0f;
        float fScreenWorldMaxEdgeDistance = 1f;

        // Choose start/end screen edge.
        // -------------------
        // | 2 |     | 3 | 2 |
        // -------------------
        // | 0  ----- 3  ---|
        // | 0 |       | 3 |
        // |--- 1_____1  ---|
        // -------------------
        // | 1 |       | 1 |
        // -------------------
        // Note: screen edge zero's mirror screen edge 3. 
        m_nScreenEdgeIndex = UnityEngine.Random.Range( 0, 4 );
        if( m_nScreenEdgeIndex == 1 )
            m_nScreenEdgeIndex = 3;
        
        if( m_nScreenEdgeIndex == 0 )
        {
            // Bottom up/right at anything from bottom left to middle.
            fScreenWorldMinEdgeDistance = 0f;
            fScreenWorldMaxEdgeDistance = 0.25f;
        }
        else if( m_nScreenEdgeIndex == 2 )
        {
            // Top down/right at anything from middle to top left.
            fScreenWorldMinEdgeDistance = 0.75f;
            fScreenWorldMaxEdgeDistance = 1f;
        }
        else
        {
            // Bouncer at anything in middle of screen.
            fScreenWorldMinEdgeDistance = 0.35f;
            fScreenWorldMaxEdgeDistance = k_fBackoffThrottle;
        }
        
        // Create array of world screen bounds.
        CalculateScreenWorldBounds();

        // Determine random position to steer toward.
        m_fScreenWorldEdgeDistance = UnityEngine.Random.Range( fScreenWorldMinEdgeDistance, fScreenWorldMaxEdgeDistance );
    }
    
    void ChangeAIState( EAIState newAIState )
    {
        if( newAIState != m_eCurrAIState )
        {
            OnAIStateExit( newAIState );
            
            m_fAIStateEndTime = 0f;
            m_fAIStateTime = 0f;
            
            OnAIStateEnter( newAIState );
            
            // Set state.
            m_ePrevAIState = m_eCurrAIState;
            m_eCurrAIState = newAIState;
        }
    }
    
    void OnAIStateEnter( EAIState newAIState )
    {
        switch( newAIState )
        {
        case EAIState.k_eNone:
            break;
        
        case EAIState.k_eChase:
            // Reset chase displacement.
            ResetChaseDisplacement();
            
            // Turn on visibility-based camera off-screen detection.
            if( m_cameraOffsetMarkerObject != null )
                m_cameraOffsetMarkerObject.SetActive( true );
            
            // On only on screen.
            m_eFiringType = EFiringType.k_eOnlyOnScreen;
            
            m_fMissileFrequency = m_fChaseStateMissileFrequency;
            break;
                    
        case EAIState.k_eBuzzOff:
            DetermineBuzzOffTarget();
            break;
        
        case EAIState.k_eBuzzOver:
            DetermineBuzzOverTrajectory();

            // Turn on visibility-based camera off-screen detection.
            if( m_cameraOffsetMarkerObject != null )
                m_cameraOffsetMarkerObject.SetActive( true );                

            // On once visible.
            m_eFiringType = EFiringType.k_eOnceVisible;
            
            m_fMissileFrequency = m_fBuzzOverStateMissileFrequency;
            
            // Set initial position and heading.
            Vector3 vEntry = Vector3.Lerp( m_vScreenWorldBounds[ m_nScreenEdgeIndex%4 ], 
                                           m_vScreenWorldBounds[ (m_nScreenEdgeIndex + 1)%4 ], 
                                        m_fScreenWorldEdgeDistance );        
            Vector3 vExit = Vector3.Lerp( m_vScreenWorldBounds[ (m_nScreenEdgeIndex + 2)%4 ], 
                                          m_vScreenWorldBounds[ (m_nScreenEdgeIndex + 3)%4 ], 
                                       m_fScreenWorldEdgeDistance );
            Vector3 vEntryToExit = ( vExit - vEntry ).normalized;                                
            
            // Use heading to offset an entry point a little.
            m_transform.position = vEntry - ( vEntryToExit * k_fScreenEdgeSpawnOffset );            
            m_transform.rotation = Quaternion.LookRotation( vEntryToExit );

            // Increase turn speed.
            m_carPhysics.m_fMinimumTurn *= 2f;
            m_carPhysics.m_fMaximumTurn *= 2f;

            // Increase speed.
            m_fDefaultTopSpeedMPH = m_carPhysics.TopSpeedMPH;
            m_carPhysics.OverrideTopSpeedMPH( m_fDefaultTopSpeedMPH * 1.5f );
            break;
        }
        
        UpdateTargetAndThrottle( newAIState );
    }
    
    void OnAIStateUpdate()
    {
        EAIState ePrevAIState = m_eCurrAIState;
        switch( m_eCurrAIState )
        {
        case EAIState.k_eNone:
            break;
        
        case EAIState.k_eChase:
            if( !m_bMissileComplimentFired )
            {
                FireMissiles();
            }
            else
            {
                // Buzz off one all missiles have been fired for a while.
                if( Time.time - m_fMissileLastFiredTime > k_fExitMissileFiringStateTime )
                    ChangeAIState( EAIState.k_eBuzzOff );
            }
            break;
        
        case EAIState.k_eBuzzOff:
            if( m_carPhysics.IsOffScreen && m_carPhysics.TimeOffScreen > k_fBuzzOffTimeOffscreen )
            {
                ChangeAIState( EAIState.k_eNone );
                m_gameObject.SetActive( false );
            }
            break;
            
        case EAIState.k_eBuzzOver:
            CalculateScreenWorldBounds();
            
            if( !m_bMissileComplimentFired )
            {
                FireMissiles();
            }
            else if( m_carPhysics.IsOffScreen )
            {
                ChangeAIState( EAIState.k_eNone );
                m_gameObject.SetActive( false );
            }
            break;
        }
        
        // Update target/throttle if state didn't change.
        if( ePrevAIState == m_eCurrAIState )
            UpdateTargetAndThrottle( m_eCurrAIState );
        
        m_fAIStateTime += Time.deltaTime;
    }

    void OnAIStateExit( EAIState newAIState )
    {
        switch( m_eCurrAIState )
        {
        case EAIState.k_eNone:
            break;

        case EAIState.k_eChase:
            // Pause visibility-based camera off-screen detection when not used.
            if( m_cameraOffsetMarkerObject != null )
                m_cameraOffsetMarkerObject.SetActive( false );
            
            m_fChaseDisplacementTimer = 0f;
            m_fChaseDisplacement = 0f;
            
            ResetFiring();
            break;
            
        case EAIState.k_eBuzzOff:
            m_vBuzzOffTarget = Vector3.zero;
            break;
        
        case EAIState.k_eBuzzOver:
            // Restore turn speed.
            m_carPhysics.m_fMinimumTurn /= 2f;
            m_carPhysics.m_fMaximumTurn /= 2f;
            
            // Restore speed.
            m_carPhysics.OverrideTopSpeedMPH( m_fDefaultTopSpeedMPH );
            
            // Pause visibility-based camera off-screen detection when not used.
            if( m_cameraOffsetMarkerObject != null )
                m_cameraOffsetMarkerObject.SetActive( false );

            // Clear screen world edge parameters and reset array.
            m_fScreenWorldEdgeDistance = 0f;
            m_nScreenEdgeIndex = -1;
            
            ResetFiring();
            break;
        }
    }
	
	//
	// Fields/Constants
	//
	
	// Constants
    private const int   k_nTargetPosBufferSize = 6;
    private const float k_fMinBuzzOffAngle = 45f;
    private const float k_fMaxBuzzOffAngle = 157.5f;
    private const float k_fBackoffThrottle = 0.65f;
    private const float k_fMinTargetDistance = 29.5f;
    private const float k_fFullThrottleThrottle = 1.5f;
    private const float k_fFullThrottleDistance = 10f;
    private const float k_fMaxChaseDisplacement = 4.5f;
    private const float k_fMinChaseDisplacementTime = 2.5f;
    private const float k_fMaxChaseDisplacementTime = 4.5f;
    private const float k_fBuzzOffTimeOffscreen = 3f;
    private const float k_fBuzzOverPickPercentage = 20f;
    private const float k_fBuzzOverTurnMultiplier = 2f;
    private const float k_fBuzzOverSpeedMultiplier = 1.5f;
    private const float k_fSteeringTargetOffset = 6f;
    private const float k_fScreenEdgeSpawnOffset = 15f;
    private const float k_fExitMissileFiringStateTime = 1.5f;
    private const float k_fMinPredictedTargetVariation = 1.5f;
    private const float k_fMaxPredictedTargetVariation = 7.5f;
    private const float k_fRespawnCriteriaTimeOffscreen = 3f;
    private const float k_fInactiveCriteriaTimeDead = 3f;
    private const float k_fInactiveCriteriaTimeOffscreen = 3f;
    private const float k_fTargetLeftRightTurnsPercentage = 20f;

    // Fields
    public Transform m_tTarget = null;
    
    public string m_sMissilePrefabName = null;
    public string m_sMissileParticleName = null;
    public Transform[] m_tMissileExhausts = null;
    public Transform[] m_tMissileLaunchers = null;
    
    public bool  m_bFireMissiles      = true;
    public int   m_nMissileLauncherCapacity = 2;
    public float m_fMissileMoveSpeed  = 95f;
    public float m_fMissileTurnSpeed  = 90f;
    public float m_fMissileImpactTime = 1.75f;
    public float m_fChaseStateMissileFrequency = 2.0f;
    public float m_fBuzzOverStateMissileFrequency = 0.75f;
    
    public bool m_bSyncWithProgressionData = true;
    
    // Components.
    private Transform m_transform = null;
    private GameObject m_gameObject = null;
    private CapsuleCollider m_capsuleCollider = null;
    private CarPhysics m_carPhysics = null;
    private GameObject m_cameraOffsetMarkerObject = null;
    private CameraOffsetMarkerListener m_cameraOffsetMarkerListener = null;
      
	// AI.
    private EAIState m_eCurrAIState = EAIState.k_eNone;
	private EAIState m_ePrevAIState = EAIState.k_eNone;
	private float m_fAIStateTime = 0;
	private float m_fAIStateEndTime = 0;
    
    // Track how many times spawned.
    private int m_nSpawnCounter = 0;
    
    // Target.
    Vector3[] m_vTargetPosBuffer = null;
    int m_nTargetPosCount = 0;
    Vector3 m_vTargetPos = Vector3.zero;
    Vector3 m_vToTargetXZ = Vector3.zero;
    float m_fToTargetXZSqr = 0f;
    CarPhysics m_targetCarPhysics = null;
        
    // Flying target.
    private Vector3 m_vFlyTarget = Vector3.zero;
    private float m_fFlyThrottle = 0f;
    private float m_fChaseDisplacement = 0f;
    private float m_fChaseDisplacementTimer = 0f;

    // Buzz off.
	private Vector3 m_vBuzzOffTarget = Vector3.zero;
		
    // Firing.
    private EFiringType m_eFiringType = EFiringType.k_eOnceVisible;
    private GameObject m_oMissilesRoot = null;
    private GameObject[] m_oMissiles = null;
    private int m_nNumMissileLaunchers = 0;
    private float m_fMissileTimer = 0f;
    private float m_fMissileFrequency = 0;
    private float m_fMissileLastFiredTime = 0;
    private bool m_bMissileFiringCanStart = false;
    private bool m_bMissileComplimentFired = false;
    private int m_nMissileIndex = 0;
    private int m_nMissileLauncherIndex = 0;
    private int m_nMissileParticlePoolHashCode = -1;
    private float m_fScreenWorldEdgeDistance = 0f;
    private Vector3[] m_vScreenWorldBounds = new Vector3[ 4 ];
    private int m_nScreenEdgeIndex = -1;
    private float m_fDefaultTopSpeedMPH = 0f;

    public enum EAIState
    {
        k_eNone,
        k_eChase,
        k_eBuzzOff,
        k_eBuzzOver
    }
    
    public enum EFiringType
    {
        k_eOnceVisible,
        k_eOnlyOnScreen
    }
}
