/*
 * Swaps player 1 between its default car and pre-built boat, bonus tank and cop car vehicles, and
 * places the pickup listeners that trigger those swaps on track tiles. Start builds one vehicle
 * and one listener per type into caches indexed by the vehicle enum. Update waits until every
 * cached car has backed up its physics settings before hiding them, and tile events from a
 * TileRandomiser are ignored until then. DoVehicleSwap both enters a swap and, when called with
 * the current type, returns to the saved default player; an optional timer ends a swap by drowning
 * the player on a boat or swapping back from the tank. Cop car swaps replace the default player
 * for good, and touch-follow state, powerups and health are carried across each swap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VehicleSwapManager : MonoBehaviour
{
    /// <summary>
    /// Size of both cache arrays; it equals the number of non-negative EVehicleType values (boat 0,
    /// bonus 1, cop car 2).
    /// </summary>
    private const int k_nNumVehicleTypes = 3;
    /// <summary>
    /// Seconds a boat swap must have run before the intro popups and boat commentary can fire.
    /// </summary>
    private const float k_fWaterIntroPopupDelay = 3.5f;
    /// <summary>
    /// Spawn offsets keep cached vehicles away from the origin. Each later type is shifted
    /// sideways: boat at z 500, tank at x 25, and cop car at x 50 when the tank exists, otherwise
    /// at x 25.
    /// </summary>
    private const float k_fVehicleInstantiateOffsetZ = 500.0f;
    private const float k_fVehicleInstantiateOffsetX = 25.0f;

    /// <summary>
    /// The non-negative values double as indices into the vehicle and listener caches, so k_eNone
    /// is never used as an index.
    /// </summary>
    public enum EVehicleType
    {
        k_eNone = -1,
        k_eBoat,
        k_eBonus,
        k_eCopCar
    }

    /// <summary>
    /// Inspector entry for one cop car choice. An empty m_sPlayerPrefabToMatch makes it a fallback
    /// def, and m_nVehicleTierToMatch of -1 turns off tier matching in DoCopCarSwap.
    /// </summary>
    [Serializable]
    public class CopCarVehicleDef
    {
        public string   m_sPrefabName;
        public string   m_sCopKeyScreenString;
        public int      m_nVehicleTierToMatch;
        public string   m_sPlayerPrefabToMatch;
        public float    m_fProgressionRewindTime;
    }

    public GameObject       m_oSwapBackEffect;
    public string           m_sBoatVehiclePrefab;
    public string           m_sBoatListenerPrefab;
    public string           m_sTankVehiclePrefab;
    public string           m_sTankListenerPrefab;
    public CopCarVehicleDef[] m_oCopCarVehicleDefs;
    /// <summary>
    /// Bounds for the tank drop countdown. They feed Unity's integer Random.Range, whose upper
    /// bound is exclusive, so 3 and 5 give a countdown of 3 or 4 tiles.
    /// </summary>
    public int              m_nMinNumTilesUntilBonusDrop = 3;
    public int              m_nMaxNumTilesUntilBonusDrop = 5;
    /// <summary>
    /// On swap back, health is raised to at least this many health chunks; zero or less turns the
    /// floor off.
    /// </summary>
    public int              m_nMinNumHealthChunksAfterSwapBack = 2;


    /// <summary>
    /// Parent of every instantiated swap vehicle and listener.
    /// </summary>
    private GameObject      m_vehicleSwapRoot;
    private GameObject[]    m_oVehicleCache;
    private GameObject[]    m_oListenerCache;
    /// <summary>
    /// Player object to return to when a swap ends. It is non-null while a temporary swap is in
    /// progress, and DoVehicleSwap tests it to tell entering from leaving.
    /// </summary>
    private GameObject      m_oDefaultPlayer;
    /// <summary>
    /// Current swap type; k_eNone while the default car is driven.
    /// </summary>
    private EVehicleType    m_eVehicleType = EVehicleType.k_eNone;
    /// <summary>
    /// Absolute Time.time at which the timed swap ends; zero means no timer is running.
    /// </summary>
    private float           m_fAutoSwapBackTime;
    /// <summary>
    /// Full duration of the current timed swap, kept so the elapsed time can be worked out.
    /// </summary>
    private float           m_fAutoSwapBackLength;
    private bool            m_bBonusDropEnabled;
    /// <summary>
    /// Tiles still to be entered before a tank drop is tried. It is decremented on each tile entry
    /// and can go to zero or below.
    /// </summary>
    private int             m_nBonusDropTileCount;
    private bool            m_bBonusDropUsed;
    private GameObject      m_oSwapBackEffectAnchor;
    /// <summary>
    /// Pool hash of the swap-back particle effect; it stays -1 unless Start finds a valid particle
    /// cache.
    /// </summary>
    private int             m_nSwapEffectHashCode = -1;
    private GameObject      m_oBoatVehicleInstance;
    private GameObject      m_oBoatListenerInstance;
    /// <summary>
    /// Tile that last received the boat listener. Re-entering that tile only reactivates the
    /// listener instead of placing it again.
    /// </summary>
    private TrackTile       m_oLastBoatTile;
    private bool            m_bBoatUsed;
    private GameObject      m_oBonusVehicleInstance;
    private GameObject      m_oBonusListenerInstance;
    /// <summary>
    /// Cop car defs filtered for the current player vehicle. Entry 0 is instantiated in Start, and
    /// the other entries are used by DoCopCarSwap.
    /// </summary>
    private CopCarVehicleDef[] m_oChosenCopCarVehicleDefs;
    private GameObject      m_oCopCarVehicleInstance;
    /// <summary>
    /// Becomes true once every cached vehicle has backed up its physics settings and been hidden;
    /// tile handlers return early until then.
    /// </summary>
    private bool            m_bDeactivatedVehicles;
    /// <summary>
    /// Touch-follow state read from the outgoing vehicle by SaveControlData and written to the
    /// incoming one by TransferControlData.
    /// </summary>
    private bool            m_bSavedValidFirstTouch;
    private int             m_nSavedFollowFingerID = -1;
    private bool            m_bWaterIntroPopupShown;
    /// <summary>
    /// Value of the BrokenPropBird stat when a boat swap starts, compared when the boat swap ends
    /// to grant an achievement.
    /// </summary>
    private int             m_nBirdsKilledAtStartOfRiverDash;

    /// <summary>
    /// Single live instance. A second copy disables itself in Awake and leaves this pointing at the
    /// first.
    /// </summary>
    private static VehicleSwapManager g_instance = null;
    public static VehicleSwapManager Get { get { return g_instance; } }
    public static bool IsValid { get { return g_instance != null; } }

    /// <summary>
    /// Calls to these logging helpers are left out of the build unless the VEHICLESWAPMANAGER_LOG
    /// symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("VEHICLESWAPMANAGER_LOG")]
    private void VehicleSwapManagerLog(string msg) { Debug.Log("VehicleSwapManager: " + msg); }
    [System.Diagnostics.Conditional("VEHICLESWAPMANAGER_LOG")]
    private void VehicleSwapManagerLogWarning(string msg) { Debug.LogWarning("VehicleSwapManager: " + msg); }
    [System.Diagnostics.Conditional("VEHICLESWAPMANAGER_LOG")]
    private void VehicleSwapManagerLogError(string msg) { Debug.LogError("VehicleSwapManager: " + msg); }

     // --------------------------------------------------------------------------------------------
    // GENERIC MONOBEHAVIOUR METHODS
    //
    private void Awake()
    {
        // The first instance registers itself; a later one is disabled and returns before building
        // any caches.
        if (!g_instance)
        {
            g_instance = this;
        }
        else
        {
            Debug.LogError("ERROR: More than one AttackAIManager instance is not allowed.");
            enabled = false;
        }

        if (!enabled)
        {
            return;
        }

        // One slot per vehicle type; a slot stays null when its type is not instantiated.
        m_oVehicleCache = new GameObject[3];
        m_oListenerCache = new GameObject[3];

        // The root sits at the origin with identity rotation, so children keep their spawn
        // positions as world positions.
        m_vehicleSwapRoot = new GameObject("VehicleSwap");
        m_vehicleSwapRoot.transform.position = Vector3.zero;
        m_vehicleSwapRoot.transform.rotation = Quaternion.identity;
    }

    private void Start()
    {
        // Spawn point starts at (0, 0, 500); each later type adds 25 on x.
        Vector3 vInstatiatePosition = Vector3.zero;
        vInstatiatePosition.z = k_fVehicleInstantiateOffsetZ;

        InstantiateSwap(EVehicleType.k_eBoat, m_sBoatVehiclePrefab, vInstatiatePosition,
                                                                       m_sBoatListenerPrefab, Vector3.zero);
        // Read back from the cache; stays null when the prefab name is empty or the prefab failed
        // to load.
        m_oBoatVehicleInstance = m_oVehicleCache[0];
        m_oBoatListenerInstance = m_oListenerCache[0];


        // Tank drops exist only when the player owns the tank keys power; otherwise no tank or
        // tank listener is built.
        m_bBonusDropEnabled = ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower(GameManager.EPowerType.k_eTankKeys);
        if (m_bBonusDropEnabled)
        {
            vInstatiatePosition.x += k_fVehicleInstantiateOffsetX;

            InstantiateSwap(EVehicleType.k_eBonus, m_sTankVehiclePrefab, vInstatiatePosition,
                                                                            m_sTankListenerPrefab, Vector3.zero);
            m_oBonusVehicleInstance = m_oVehicleCache[1];
            m_oBonusListenerInstance = m_oListenerCache[1];
            // The listener's first state is saved so CheckForBonusDrop can restore it each time
            // the listener is reused.
            if (m_oBonusListenerInstance != null)
            {
                GameObjectRestoreBehaviour.SaveObjectState(m_oBonusListenerInstance);
            }


            // First tank countdown, drawn the same way as after each tank ride.
            m_nBonusDropTileCount = UnityEngine.Random.Range(m_nMinNumTilesUntilBonusDrop,
                                                                m_nMaxNumTilesUntilBonusDrop);
        }

        // Only the first chosen cop car def is instantiated here, and later indices are built on
        // demand by DoCopCarSwap. The cop car has no listener prefab, so its listener slot stays
        // null.
        ChooseCopCarVehicleDefs();
        if (m_oChosenCopCarVehicleDefs != null && m_oChosenCopCarVehicleDefs.Length > 0)
        {
            vInstatiatePosition.x += k_fVehicleInstantiateOffsetX;
            InstantiateSwap(EVehicleType.k_eCopCar, m_oChosenCopCarVehicleDefs[0].m_sPrefabName, vInstatiatePosition, null, Vector3.zero);
            m_oCopCarVehicleInstance = m_oVehicleCache[2];

            // When the vehicle index was set from outside, GameManager stats are applied to the
            // cop car with an index of -1.
            if(m_oCopCarVehicleInstance != null && ZalnoviaSingleton<GameManager>.Get.VehicleIndexSetExternally)
            {
                ZalnoviaSingleton<GameManager>.Get.ApplyStatsToPhysics(m_oCopCarVehicleInstance, -1);
            }
        }


        // An anchor is needed because the swap-back effect is played on a transform that
        // UpdateAutoSwapBack moves to the player.
        if (ParticleSystemCache.IsValid)
        {
            m_oSwapBackEffectAnchor = new GameObject("VehicleSwapBackEffectAnchor");
            m_oSwapBackEffectAnchor.transform.position = Vector3.zero;
            m_oSwapBackEffectAnchor.transform.rotation = Quaternion.identity;

            m_nSwapEffectHashCode = ParticleSystemCache.Get.GetPoolHashCode(m_oSwapBackEffect.name);
        }

        // Cached so the water intro popup is shown at most once per run by UpdateAutoSwapBack.
        m_bWaterIntroPopupShown = ZalnoviaSingleton<GameManager>.Get.HasPopupBeenShown("WATER_INTRO");

        // Listeners start hidden. Vehicles stay active until their physics has backed up its
        // settings, which CheckForInitialDeactivation waits for.
        DeactivateAllListeners();
    }

    /// <summary>
    /// Vehicle deactivation is polled each frame until it succeeds; the swap-back timer is checked
    /// every frame.
    /// </summary>
    private void Update()
    {
        if (!m_bDeactivatedVehicles)
        {
            CheckForInitialDeactivation();
        }

        UpdateAutoSwapBack();
    }
    
    /// <summary>
    /// Defs whose m_sPlayerPrefabToMatch equals the current vehicle prefab take priority, defs with
    /// an empty match are the fallback, and defs naming another prefab are dropped. With defs A
    /// matching X, B empty and C matching Y, player X gives [A] and player Z gives [B]. If both
    /// lists are empty, the field is left as it was.
    /// </summary>
    private void ChooseCopCarVehicleDefs()
    {
        if(m_oCopCarVehicleDefs != null && m_oCopCarVehicleDefs.Length > 0)
        {
            string sPlayerPrefabName = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleGamePrefabName();
            int nNumCopCarDefs = m_oCopCarVehicleDefs.Length;

            List<CopCarVehicleDef> oDefaultCopCarVehicleDefsList = new List<CopCarVehicleDef>();
            List<CopCarVehicleDef> oSpecificCopCarVehicleDefsList = new List<CopCarVehicleDef>();

            for (int nDef = 0; nDef < nNumCopCarDefs; nDef++)
            {
                CopCarVehicleDef oCopCarVehicleDef = m_oCopCarVehicleDefs[nDef];
                if (!String.IsNullOrEmpty(oCopCarVehicleDef.m_sPlayerPrefabToMatch))
                {
                    if(oCopCarVehicleDef.m_sPlayerPrefabToMatch == sPlayerPrefabName)
                    {
                        oSpecificCopCarVehicleDefsList.Add(oCopCarVehicleDef);
                    }
                }
                else
                {
                    oDefaultCopCarVehicleDefsList.Add(oCopCarVehicleDef);
                }
            }

            if(oSpecificCopCarVehicleDefsList.Count > 0)
            {
                m_oChosenCopCarVehicleDefs = oSpecificCopCarVehicleDefsList.ToArray();
            }
            else if(oDefaultCopCarVehicleDefsList.Count > 0)
            {
                m_oChosenCopCarVehicleDefs = oDefaultCopCarVehicleDefsList.ToArray();
            }
        }
    }

    /// <summary>
    /// A cached vehicle counts as finished only when it has a CarPhysics whose ValidSettingsBackup
    /// is true. All vehicles are hidden at once when every cached one is finished, which is
    /// immediate when the cache holds none.
    /// </summary>
    private void CheckForInitialDeactivation()
    {
        int nNumVehicles = 0;
        int nNumVehiclesFinished = 0;

        for(int i = 0, c = m_oVehicleCache.Length; i < c; i++)
        {
            GameObject oVehicle = m_oVehicleCache[i];
            if(oVehicle != null)
            {
                CarPhysics oCarPhysics = oVehicle.GetComponent<CarPhysics>();
                if(oCarPhysics != null && oCarPhysics.ValidSettingsBackup)
                {
                    nNumVehiclesFinished++;
                }
                
                nNumVehicles++;
            }
        }

        if(nNumVehiclesFinished == nNumVehicles)
        {
            m_bDeactivatedVehicles = true;
            DeactivateAllVehicles();
        }
    }

    /// <summary>
    /// Runs only while a deadline is set. The boat case handles intro popups and drowning, and the
    /// tank case swaps back with an effect.
    /// </summary>
    private void UpdateAutoSwapBack()
    {
        if(m_fAutoSwapBackTime > 0.0f)
        {
            // If player 1 is dead, the timer is cleared without any swap back.
            if(!LevelManager.IsPlayer1Alive())
            {
                m_fAutoSwapBackTime = 0.0f;
                m_fAutoSwapBackLength = 0.0f;
                return;
            }

            // True from the first frame whose time reaches the deadline.
            bool bSwapBack = (Time.time >= m_fAutoSwapBackTime);

            switch(m_eVehicleType)
            {
            // Timer expiry on the boat kills the player instead of swapping back, so a crossing
            // has to be ended by a second boat DoVehicleSwap before the deadline.
            case EVehicleType.k_eBoat:
                if (bSwapBack)
                {
                    LevelManager.Get.KillPlayer();
                }
                else
                {
                    // Elapsed time is the length minus the time remaining. With a 10 s timer
                    // started at 100, at time 104 there are 6 s left, so 4 s have passed, which is
                    // past the 3.5 s delay.
                    float fSwapBackTimePassed = (m_fAutoSwapBackLength - (m_fAutoSwapBackTime - Time.time));
                    if(fSwapBackTimePassed > k_fWaterIntroPopupDelay)
                    {
                        // For one named vehicle, a two-part popup chain replaces the water intro,
                        // and the game stays paused until the second popup closes.
                        if(ZalnoviaSingleton<GameManager>.Get.GetVehicleName(ZalnoviaSingleton<GameManager>.Get.CurrentVehicle) == "A_TEAM_VAN")
                        {
                            if(!ZalnoviaSingleton<GameManager>.Get.HasPopupBeenShown("A_TEAM_BOAT_1"))
                            {
                                LevelManager.Get.PauseGame();
                                ZalnoviaSingleton<GameManager>.Get.ShowPopup("A_TEAM_BOAT_1", () => {

                                    ZalnoviaSingleton<GameManager>.Get.ShowPopup("A_TEAM_BOAT_2", () => {

                                        LevelManager.Get.UnPauseGame();

                                    });

                                });
                            }
                        }
                        else if(!m_bWaterIntroPopupShown)
                        {
                            // The flag is set before the popup opens so later updates never open
                            // it again.
                            LevelManager.Get.PauseGame();
                            m_bWaterIntroPopupShown = true;
                            ZalnoviaSingleton<GameManager>.Get.ShowPopup("WATER_INTRO", ()=>{

                                LevelManager.Get.UnPauseGame();

                            });
                        }

                        // Reached on every update past the delay while the boat timer is still
                        // running.
                        ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("Boat");
                    }
                }
                break;

            case EVehicleType.k_eBonus:
                if (bSwapBack)
                {
                    // Passing the current type makes DoVehicleSwap take its swap-back branch,
                    // which restores the default player and carries touch control over.
                    DoVehicleSwap(m_eVehicleType, 0.0f, true);


                    // The effect is placed at player 1's transform as read after the swap.
                    if (ParticleSystemCache.IsValid)
                    {
                        GameObject oPlayer = LevelManager.GetPlayer1();
                        m_oSwapBackEffectAnchor.transform.position = oPlayer.transform.position;
                        m_oSwapBackEffectAnchor.transform.rotation = oPlayer.transform.rotation;
                        ParticleSystemCache.Get.Play(m_nSwapEffectHashCode, m_oSwapBackEffectAnchor.transform, Vector3.zero, Quaternion.identity);
                    }
                }
                break;

            default:
                break;
            }

            // Clearing the deadline makes expiry fire only once.
            if (bSwapBack)
            {
                m_fAutoSwapBackTime = 0.0f;
            }
        }
    }

    /// <summary>
    /// Hides the pooled objects and clears the singleton, so Get returns null afterwards.
    /// </summary>
    private void OnDestroy()
    {
        DeactivateAllListeners();
        DeactivateAllVehicles();

        if (g_instance == this)
        {
            g_instance = null;
        }
    }

    
    /// <summary>
    /// With the current type, ends the swap by restoring m_oDefaultPlayer; with a new type,
    /// activates that cached vehicle and keeps the outgoing player. A positive fAutoSwapbackTime
    /// starts a timer, and bTransferControl carries touch-follow state across. Both paths end in
    /// LevelManager.SwapPlayer with a health value.
    /// </summary>
    public void DoVehicleSwap(EVehicleType eVehicleType, float fAutoSwapbackTime, bool bTransferControl)
    {
        GameObject vehicle = null;
        GameObject player = LevelManager.GetPlayer1();

        Vector3 playerPos = player.transform.position;
        Quaternion playerRot = player.transform.rotation;

        // Leaving needs a saved default player; without one, nothing is swapped because vehicle
        // stays null.
        if (m_eVehicleType == eVehicleType)
        {
            if (m_oDefaultPlayer != null)
            {
                switch (eVehicleType)
                {
                    // Ending a crossing resumes the progression paused on entry. Outside race mode
                    // it also records stats, where no damage means health is exactly 100.
                    case EVehicleType.k_eBoat:
                        if (ProgressionData.IsValid)
                        {
                            ProgressionData.Get.StartProgression();
                        }

                        if(!ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
                        {
                            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("RiverDashesCompleted", 1);

                            CarPhysics oCarPhysics = LevelManager.GetPlayer1CarPhysics();
                            if(oCarPhysics != null && oCarPhysics.GetHealth() == 100)
                            {
                                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("RiverDashesCompletedNoDamage", 1);
                            }

                            // The achievement is granted when the bird stat has not changed since
                            // the boat swap began.
                            if(ZalnoviaSingleton<StatsManager>.Get.GetInt("BrokenPropBird") == m_nBirdsKilledAtStartOfRiverDash)
                            {
                                ZalnoviaSocial.Get.ReportAchievement("GCWaterBirds01", 100.0f);
                            }
                        }                        

                        break;

                    // After a tank ride, a new countdown to the next drop is drawn.
                    case EVehicleType.k_eBonus:
                        m_nBonusDropTileCount = UnityEngine.Random.Range(m_nMinNumTilesUntilBonusDrop,
                                                                            m_nMaxNumTilesUntilBonusDrop);
                        break;
                }


                // The default player comes back at the current position, moved to drive height.
                playerPos.y = LevelManager.GetDriveHeight();
                vehicle = ActivateCachedVehicle(m_oDefaultPlayer, playerPos, playerRot);

                // Entering a boat or tank hid the power display; it is shown again only if the
                // restored vehicle has an active powerup.
                TouchPowerupControl tpc = vehicle.GetComponent<TouchPowerupControl>();
                if (tpc.ActiveCarPowerup != null)
                {
                    LevelManager.Get.GetIngameHUD().SetPowerDisplayActive(true);
                }


                // After a cop car swap the default player can be the cop car, so restoring it
                // keeps the type k_eCopCar instead of k_eNone.
                if(vehicle == m_oCopCarVehicleInstance)
                {
                    m_eVehicleType = EVehicleType.k_eCopCar;
                }
                else
                {
                    m_eVehicleType = EVehicleType.k_eNone;
                }
                
                // Clearing the saved player marks the return to normal driving.
                m_fAutoSwapBackTime = m_fAutoSwapBackLength = 0.0f;
                m_oDefaultPlayer = null;
            }
        }
        else
        {

            // Each case leaves vehicle null when its cached instance is missing.
            switch (eVehicleType)
            {
                case EVehicleType.k_eBoat:

                    if (m_oBoatVehicleInstance != null)
                    {
                        vehicle = ActivateCachedVehicle(m_oBoatVehicleInstance, playerPos, playerRot);
                        // Snapshot for the bird achievement checked when the crossing ends.
                        m_nBirdsKilledAtStartOfRiverDash = ZalnoviaSingleton<StatsManager>.Get.GetInt("BrokenPropBird");
                        LevelManager.Get.GetIngameHUD().SetPowerDisplayActive(false);

                        // Progression stays paused for the whole crossing and is resumed in the
                        // swap-back branch.
                        if (ProgressionData.IsValid)
                        {
                            ProgressionData.Get.PauseProgression();
                        }

                        // TankAndBoatUsed is incremented once, on the first use of whichever of
                        // boat and tank comes second. For example, tank then boat increments it on
                        // the boat.
                        if (!m_bBoatUsed)
                        {
                            if (m_bBonusDropUsed)
                            {
                                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TankAndBoatUsed", 1);
                            }

                            m_bBoatUsed = true;
                        }
                        
                        // In race mode the boat gets no timer, so expiry can never kill the
                        // player.
                        if(ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
                        {
                            fAutoSwapbackTime = 0.0f;
                        }
                    }

                    break;

                case EVehicleType.k_eBonus:
                    if (m_oBonusVehicleInstance != null)
                    {
                        vehicle = ActivateCachedVehicle(m_oBonusVehicleInstance, playerPos, playerRot);
                        LevelManager.Get.SetNotableEvent(LevelManager.ENotableEvents.k_eTank);
                        ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary(m_sTankVehiclePrefab);
                        LevelManager.Get.GetIngameHUD().SetPowerDisplayActive(false);

                        if (!m_bBonusDropUsed)
                        {
                            if (m_bBoatUsed)
                            {
                                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TankAndBoatUsed", 1);
                            }

                            m_bBonusDropUsed = true;
                        }

                        ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TanksDriven", 1);
                    }
                    break;

                // The cop car is placed on a nearby road section rather than at the player's exact
                // pose.
                case EVehicleType.k_eCopCar:
                    if (m_oCopCarVehicleInstance != null)
                    {
                        SafelyPlaceAndActivateCachedCopCar();
                        vehicle = m_oCopCarVehicleInstance;

                        ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("CopCar");
                    }
                    break;
            }

            // Stored as an absolute deadline plus a length. For example, 8 s at Time.time 20 gives
            // a deadline of 28 and a length of 8.
            if (fAutoSwapbackTime > 0.0f)
            {
                m_fAutoSwapBackTime = Time.time + fAutoSwapbackTime;
                m_fAutoSwapBackLength = fAutoSwapbackTime;
            }
            else
            {
                m_fAutoSwapBackTime = 0.0f;
                m_fAutoSwapBackLength = 0.0f;
            }


            // The outgoing player is saved only when leaving the normal car or the cop car. Going
            // from tank to boat keeps the first saved player, so ending the boat returns to it.
            if ((m_eVehicleType == EVehicleType.k_eNone) || (m_eVehicleType == EVehicleType.k_eCopCar))
            {
                m_oDefaultPlayer = player;
            }

            // Set after the check above because that check reads the previous type.
            m_eVehicleType = eVehicleType;
        }


        // Shared by both entering and leaving.
        if (vehicle != null)
        {
            // Full health is passed unless the swap-back floor below applies.
            int nHealth = 100;
            if (bTransferControl)
            {
                // Control state is read from the outgoing player before SwapPlayer replaces it.
                SaveControlData(player);
            }

            // The floor applies only on swap back, when m_oDefaultPlayer was cleared. With a chunk
            // of 20 and 2 chunks, the floor is 40: health 25 becomes 40, and 60 stays 60.
            if(m_oDefaultPlayer == null && m_nMinNumHealthChunksAfterSwapBack > 0)
            {
                CarPhysics oNewCarPhysics = vehicle.GetComponent<CarPhysics>();
                if(oNewCarPhysics != null)
                {
                    nHealth = oNewCarPhysics.GetHealth();
                    int nMinHealthDesired = (oNewCarPhysics.GetHealthChunk() * m_nMinNumHealthChunksAfterSwapBack);
                    if(nHealth < nMinHealthDesired)
                    {
                        nHealth = nMinHealthDesired;
                    }
                }
            }
            

            LevelManager.Get.SwapPlayer(vehicle, nHealth);


            // This also counts when a swap back restores the cop car, because the type was set to
            // k_eCopCar above.
            if (m_eVehicleType == EVehicleType.k_eCopCar)
            {
                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopKeysUsed", 1);
            }

            ZalnoviaSingleton<ObjectivesManager>.Get.OnVehicleChanged();


            // Control data is written to the new vehicle only after it has been swapped in.
            if (bTransferControl)
            {
                TransferControlData(vehicle);
            }
        }
    }

    /// <summary>
    /// Index 0 uses the cop car built in Start through the normal swap. Other valid indices build
    /// that def's prefab, place it, and swap it in at full health. Afterwards the previous player
    /// object is destroyed and the cop car becomes the default player.
    /// </summary>
    public void DoCopCarSwap(int nCopCarIndex)
    {
        GameObject oPlayer = LevelManager.GetPlayer1();

        if (nCopCarIndex == 0)
        {
            DoVehicleSwap(EVehicleType.k_eCopCar, 0.0f, false);
        }
        else if(m_oChosenCopCarVehicleDefs != null && nCopCarIndex < m_oChosenCopCarVehicleDefs.Length)
        {
            // Replaces cache slot 2 when the prefab loads; if loading fails, the slot keeps its
            // previous cop car.
            InstantiateSwap(EVehicleType.k_eCopCar, m_oChosenCopCarVehicleDefs[nCopCarIndex].m_sPrefabName, Vector3.zero, null, Vector3.zero);
            m_oCopCarVehicleInstance = m_oVehicleCache[2];

            if(m_oCopCarVehicleInstance != null)
            {
                SafelyPlaceAndActivateCachedCopCar(nCopCarIndex);
                LevelManager.Get.SwapPlayer(m_oCopCarVehicleInstance, 100);

                // If the def's tier is above the current vehicle's tier, stats come from the first
                // vehicle in the list with that tier. For example, current tier 1 with def tier 3
                // uses the first tier-3 entry; a tier of -1 keeps the current vehicle.
                if(ZalnoviaSingleton<GameManager>.Get.VehicleIndexSetExternally)
                {
                    int nVehicleIndex = ZalnoviaSingleton<GameManager>.Get.CurrentVehicle;
                    GameManager.VehicleDef oCurrentVehicleDef = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef();
                    if(oCurrentVehicleDef != null)
                    {
                        int nTierToMatch = m_oChosenCopCarVehicleDefs[nCopCarIndex].m_nVehicleTierToMatch;
                        if(nTierToMatch != -1 && nTierToMatch > oCurrentVehicleDef.m_nTier)
                        {
                            GameManager.VehicleDef[] oVehicleList = ZalnoviaSingleton<GameManager>.Get.GetVehicleList();
                            if(oVehicleList != null)
                            {
                                for(int i = 0, c = oVehicleList.Length; i < c; i++)
                                {
                                    if(oVehicleList[i].m_nTier == nTierToMatch)
                                    {
                                        nVehicleIndex = i;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    ZalnoviaSingleton<GameManager>.Get.ApplyStatsToPhysics(m_oCopCarVehicleInstance, nVehicleIndex);

                    // nVehicleIndex is CurrentVehicle or the matched list index here.
                    if(nVehicleIndex != -1 && AttackAIManager.IsValid)
                    {
                        AttackAIManager.Get.EqualiseAttackerTopSpeeds();
                    }
                }
                

                // Cop car swaps never use a timer.
                m_fAutoSwapBackTime = 0.0f;
                m_eVehicleType = EVehicleType.k_eCopCar;

                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopKeysUsed", 1);
                ZalnoviaSingleton<ObjectivesManager>.Get.OnVehicleChanged();
            }
        }

        // The old player is the saved default while a temporary swap is active; otherwise it is
        // the current player 1.
        GameObject oOldPlayer = (m_oDefaultPlayer != null) ? m_oDefaultPlayer : oPlayer;
        if (ParticleSystemCache.IsValid)
        {
            ParticleSystemCache.Get.ReleasePoolParticles(oOldPlayer, true); // Release all pooled FX on the old player gameobject.
        }

        // Prevent CarSound unloading the engine sound if it is going to be used by the new CarSound object.
        CarSound oPlayerSound = oOldPlayer.GetComponent<CarSound>();
        CarSound oCopCarSound = m_oCopCarVehicleInstance.GetComponent<CarSound>();
        if(oPlayerSound != null && oCopCarSound != null && oPlayerSound.m_enginePrefab == oCopCarSound.m_enginePrefab)
        {
            oPlayerSound.DontUnloadEngine = true;
        }

        // The cop car becomes the default player, so a later boat or tank ride swaps back to it.
        m_oDefaultPlayer = m_oCopCarVehicleInstance;
        Destroy(oOldPlayer);
        oOldPlayer = null;
    }

    public CopCarVehicleDef[] ChosenCopCarVehicleDefs { get { return m_oChosenCopCarVehicleDefs; } }
    public EVehicleType VehicleType             { get { return m_eVehicleType; } }
    /// <summary>
    /// Active while a deadline is stored.
    /// </summary>
    public bool         AutoSwapBackActive      { get { return m_fAutoSwapBackTime > 0.0f; } }
    public float        AutoSwapBackTime        { get { return m_fAutoSwapBackTime; } }
    public float        AutoSwapBackLength      { get { return m_fAutoSwapBackLength; } }
    public TrackTile    LastBoatTile            { get { return m_oLastBoatTile; } }
    public bool         BonusDropUsed           { get { return m_bBonusDropUsed; } }
    public bool         BoatUsed                { get { return m_bBoatUsed; } }

    /// <summary>
    /// Brings the cop car back in place: it is placed on a road section again, reported to the
    /// attack AI, revived at 100 health and has its engine restarted. Any running timer is cleared
    /// first.
    /// </summary>
    public void ReviveCopCar()
    {
        m_fAutoSwapBackTime = 0.0f;
        
        SafelyPlaceAndActivateCachedCopCar();

        if(AttackAIManager.IsValid)
        {
            AttackAIManager.Get.OnPlayerVehicleSwap(m_oCopCarVehicleInstance);
        }

        CarPhysics oCarPhysics = m_oCopCarVehicleInstance.GetComponent<CarPhysics>();
        if(oCarPhysics != null)
        {
            oCarPhysics.Revive(100);
        }

        CarSound oCarSound = m_oCopCarVehicleInstance.GetComponent<CarSound>();
        if(oCarSound != null)
        {
            oCarSound.StartEngine();
        }
    }

    /// <summary>
    /// Subscribes the tile handlers; a disabled duplicate manager subscribes nothing. Each call
    /// adds the handlers again.
    /// </summary>
    public void SetTileRandomiser(TileRandomiser randomiser)
    {
        if (!this.enabled)
        {
            return;
        }

        randomiser.TileDetached += OnTileDetached;
        randomiser.TileEntered += OnTileEntered;
        randomiser.TileExited += OnTileExited;
    }

    /// <summary>
    /// When the boat listener's tile is detached, the listener is hidden and the remembered tile is
    /// cleared so a later tile can host it.
    /// </summary>
    private void OnTileDetached(object sender, TileRandomiser.TileEventArgs args)
    {
        if(!m_bDeactivatedVehicles)
        {
            return;
        }

        TrackTile trackTile = args.Tile;
        if (trackTile == m_oLastBoatTile)
        {
            if(m_oBoatListenerInstance != null && m_oBoatListenerInstance.activeSelf)
            {
                m_oBoatListenerInstance.SetActive(false);
            }

            m_oLastBoatTile = null;
        }
    }

    /// <summary>
    /// The tank countdown advances only when not driving the tank; the boat check runs on every
    /// entered tile.
    /// </summary>
    private void OnTileEntered(object sender, TileRandomiser.TileEventArgs args)
    {
        if(!m_bDeactivatedVehicles)
        {
            return;
        }

        TrackTile trackTile = args.Tile;
        if (m_bBonusDropEnabled && m_eVehicleType != EVehicleType.k_eBonus)
        {
            CheckForBonusDrop(trackTile);
        }

        CheckForBoatSwap(trackTile);
    }

    /// <summary>
    /// Starts from the player's pose, or from the safe death pose after a fall or flip. It moves to
    /// the nearest road section on the current tile, facing the section's forward or its reverse,
    /// whichever is within 90 degrees of the car. If a capsule test at that spot hits, it slides
    /// along a long section or jumps across a junction. It then activates the car, hands over
    /// powerups and rewinds progression.
    /// </summary>
    private void SafelyPlaceAndActivateCachedCopCar(int nCopCarIndex = 0)
    {
        // Hiding first makes the SetActive(true) in ActivateCachedVehicle a fresh activation even
        // when the cop car is already live, as in ReviveCopCar.
        if(m_oCopCarVehicleInstance.activeSelf)
        {
            m_oCopCarVehicleInstance.SetActive(false);
        }

        GameObject oPlayer = LevelManager.GetPlayer1();
        CarPhysics oPlayerCarPhysics = LevelManager.GetPlayer1CarPhysics();

        Vector3 vCopCarPosition;
        Quaternion qCopCarRotation;
        if (oPlayerCarPhysics != null && (oPlayerCarPhysics.FellToDeath || oPlayerCarPhysics.FlippedAtDeath))
        {
            vCopCarPosition = oPlayerCarPhysics.SafeDeathPosition;
            qCopCarRotation = oPlayerCarPhysics.SafeDeathRotation;
        }
        else
        {
            vCopCarPosition = oPlayer.transform.position;
            qCopCarRotation = oPlayer.transform.rotation;
        }

        TrackTile oRandomisedTile = TileRandomiser.Get.CurrentTile;
        if (oRandomisedTile != null)
        {
            int nNumRoadSections = oRandomisedTile.NumRoadSections;

            if(nNumRoadSections > 0)
            {
                RoadAISection oSafeSection = null;
                // The nearest section is found by squared distance from the start pose.
                float fSqrMinDistToPlayer = float.MaxValue;
                foreach (RoadAISection oRoadSection in oRandomisedTile.RoadSections)
                {
                    if(oRoadSection != null)
                    {
                        Vector3 vSectionPos = oRoadSection.transform.position;
                        Vector3 vTowardsSection = (vSectionPos - vCopCarPosition);
                        float fSqrDistToPlayer = vTowardsSection.sqrMagnitude;
                        if(fSqrDistToPlayer < fSqrMinDistToPlayer)
                        {
                            fSqrMinDistToPlayer = fSqrDistToPlayer;
                            oSafeSection = oRoadSection;
                        }
                    }
                }

                bool bRotate180 = false;
                Transform oSafeSectionTransform = oSafeSection.transform;
                Quaternion qSectionForwardRotation = oSafeSectionTransform.rotation;
                float fAngleFromSectionRotation = Quaternion.Angle(qCopCarRotation, qSectionForwardRotation);

                // Over 90 degrees means the car faces against the section, so it is turned 180
                // degrees about y. A heading 170 degrees off becomes the section's rotation times
                // a half-turn yaw.
                if(fAngleFromSectionRotation > 90.0f)
                {
                    Quaternion qRotate180 = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                    qCopCarRotation = (qSectionForwardRotation * qRotate180);
                    bRotate180 = true;
                }
                else
                {
                    qCopCarRotation = oSafeSectionTransform.rotation;
                }

                vCopCarPosition = oSafeSectionTransform.position;

                // When the collider is not a capsule, the car stays at the section centre with no
                // overlap test.
                CapsuleCollider vehicleCapsule = m_oCopCarVehicleInstance.collider as CapsuleCollider;
                if(vehicleCapsule != null)
                {
                    // Check if we are initial overlapping the far end of the road 
                    // (e.g. placing near the start of the road, but we want to place the car near the end).
                    Vector3 vSectionForward = oSafeSectionTransform.forward;
                    // The capsule is padded by 25 percent and laid along the section, centred on
                    // the placement point. A height of 4 becomes 5, with ends 2.5 either side.
                    float fCapsuleHeight = vehicleCapsule.height * 1.25f;
                    float fCapsuleRadius = vehicleCapsule.radius * 1.25f;
                    const int nLayerMask = -2138832896;
                    
                    Vector3 vCapsuleBottom = (vCopCarPosition - (vSectionForward * (fCapsuleHeight * 0.5f)));
                    Vector3 vCapsuleTop = (vCopCarPosition + (vSectionForward * (fCapsuleHeight * 0.5f)));

                    if(Physics.CheckCapsule(vCapsuleBottom, vCapsuleTop, fCapsuleRadius, nLayerMask))
                    {
                        // The drive direction is taken along the way the car will face, which is
                        // reversed when it was flipped.
                        bool bCopCarDirection;
                        if(bRotate180)
                        {
                            bCopCarDirection = oSafeSection.GetDriveDirection(-vSectionForward);
                        }
                        else
                        {
                            bCopCarDirection = oSafeSection.GetDriveDirection(vSectionForward);
                        }

                        const int kNumCopCarsToFitOnSection = 3;

                        // Long means at least three padded car lengths. With a padded length of 5
                        // the section must be 15 long, and the car moves 7.5 along the end
                        // direction.
                        float fMinSectionTrackLength = (fCapsuleHeight * kNumCopCarsToFitOnSection);
                        if (oSafeSection.GetLength() >= fMinSectionTrackLength)
                        {
                            // If the section is really long, then we can place the cop car along the road section towards the original drive direction.
                            Vector3 vSectionEndWorld;
                            oSafeSection.GetEndVector(bCopCarDirection, out vSectionEndWorld);

                            vCopCarPosition += (vSectionEndWorld.normalized * (fMinSectionTrackLength * 0.5f));
                        }
                        else
                        {
                            // When the section is short, it will imply that the crossroads lies close to the end of this road section; 
                            // we can use this knowledge to then choose the road section on the other side of the crossroads.
                            RoadAIJunction[] oCrossRoads = (bCopCarDirection ? oSafeSection.m_positiveEndJunctions : oSafeSection.m_negativeEndJunctions);
                            if(oCrossRoads == null)
                            {
                                // Intersections can have invalid ends, so we should check the opposite ends of the roads too.
                                // (This could happen with one way roads).
                                oCrossRoads = (bCopCarDirection ? oSafeSection.m_negativeEndJunctions : oSafeSection.m_positiveEndJunctions);
                            }

                            // Picks the nearest active linked section other than the current one,
                            // measured from the current section centre.
                            if (oCrossRoads != null)
                            {
                                RoadAISection oNextSafeSection = null;
                                float fSqrMinNextSafeSectionDistToLastSafeSection = float.MaxValue;

                                for (int junction = 0, junctionCount = oCrossRoads.Length; junction < junctionCount; junction++)
                                {
                                    RoadAIJunction oCrossRoad = oCrossRoads[junction];

                                    if (oCrossRoad != null && oCrossRoad.m_linkedRoadSections != null)
                                    {
                                        for (int section = 0, sectionCount = oCrossRoad.m_linkedRoadSections.Length; section < sectionCount; section++)
                                        {
                                            RoadAISection oLinkedSection = oCrossRoad.m_linkedRoadSections[section];

                                            if (oLinkedSection != null && oLinkedSection != oSafeSection
                                                    && oLinkedSection.gameObject.activeInHierarchy)
                                            {
                                                Vector3 vLinkedSectionPos = oLinkedSection.transform.position;
                                                Vector3 vTowardsLinkedSection = (vLinkedSectionPos - vCopCarPosition);
                                                float fSqrDistToLastSafeSection = vTowardsLinkedSection.sqrMagnitude;
                                                if (fSqrDistToLastSafeSection < fSqrMinNextSafeSectionDistToLastSafeSection)
                                                {
                                                    fSqrMinNextSafeSectionDistToLastSafeSection = fSqrDistToLastSafeSection;
                                                    oNextSafeSection = oLinkedSection;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (oNextSafeSection != null)
                                {
                                    Transform oNextSafeSectionTransform = oNextSafeSection.transform;
                                    // Keeps the same flip choice that was made for the first
                                    // section.
                                    if(bRotate180)
                                    {
                                        Quaternion qRotate180 = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                                        qCopCarRotation = (oNextSafeSectionTransform.rotation * qRotate180);
                                    }
                                    else
                                    {
                                        qCopCarRotation = oNextSafeSectionTransform.rotation;
                                    }

                                    vCopCarPosition = oNextSafeSectionTransform.position;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("NO road sections on " + oRandomisedTile.name + " on which to place the cop car!");
            }
        }

        // Height is always moved to drive height, whichever placement path was taken.
        vCopCarPosition.y = LevelManager.GetDriveHeight();
        GameObject oCopCarVehicle = ActivateCachedVehicle(m_oCopCarVehicleInstance, vCopCarPosition, qCopCarRotation);

        // Leaving the tank takes powerups from the saved default player; otherwise they come from
        // player 1.
        TouchPowerupControl oTouchPowerupControl = oCopCarVehicle.GetComponent<TouchPowerupControl>();
        if (oTouchPowerupControl != null)
        {
            oTouchPowerupControl.EnsurePowerupsExist();
            if (m_eVehicleType == EVehicleType.k_eBonus)
            {
                oTouchPowerupControl.TransferFrom(m_oDefaultPlayer);
            }
            else
            {
                oTouchPowerupControl.TransferFrom(oPlayer);
            }
        }

        // Rewind the progression time by an amount a cop car prefab can set.
        if(ProgressionData.IsValid)
        {
            // Example: progression 30 with a rewind of 12 gives 18, and a rewind of 40 is clamped
            // to 0. A missing def returns -1, which skips the rewind.
            float fCopCarProgressionRewindTime = GetCopCarProgressionRewindTime(nCopCarIndex);

            if(fCopCarProgressionRewindTime > 0.0f)
            {
                float fCurrentProgressionTime = ProgressionData.Get.ProgressionTime;
                float fNewProgressionTime = (fCurrentProgressionTime - fCopCarProgressionRewindTime);
                ProgressionData.Get.ProgressionTime = (Mathf.Max(fNewProgressionTime, 0.0f));
            }
        }
    }

    /// <summary>
    /// Returns -1 when there are no chosen defs or the index is past their end.
    /// </summary>
    private float GetCopCarProgressionRewindTime(int nCopCarIndex)
    {
        if(m_oChosenCopCarVehicleDefs != null && nCopCarIndex < m_oChosenCopCarVehicleDefs.Length)
        {
            return m_oChosenCopCarVehicleDefs[nCopCarIndex].m_fProgressionRewindTime;
        }

        return -1.0f;
    }

    /// <summary>
    /// Each entered tile lowers the countdown; at zero or below a drop is tried unless on the boat.
    /// It picks the off-screen bonus swap point nearest the player on the XZ plane. If no point
    /// qualifies, the countdown stays at or below zero, so the next tile tries again.
    /// </summary>
    private void CheckForBonusDrop(TrackTile oTile)
    {
        if((--m_nBonusDropTileCount <= 0) && m_eVehicleType != EVehicleType.k_eBoat)
        {
            int nNumSwapPoints = oTile.NumVehicleSwapPoints;

            if (nNumSwapPoints > 0)
            {
                Vector3 playerPos = LevelManager.GetPlayer1().transform.position;

                float fNearestSqrDist = float.MaxValue;
                int nNearestIndex = -1;

                for (int i = 0; i < nNumSwapPoints; ++i)
                {
                    VehicleSwapPoint swapPoint = oTile.VehicleSwapPoints[i];

                    Vector3 swapPos = swapPoint.transform.position;

                    if (swapPoint.VehicleType == EVehicleType.k_eBonus && !AIUtilities.IsPointOnScreen(swapPos))
                    {
                        float fSqrDist = AIUtilities.GetXZDistanceSqrBetweenPoints(playerPos, swapPos);
                        if (fSqrDist < fNearestSqrDist)
                        {
                            fNearestSqrDist = fSqrDist;
                            nNearestIndex = i;
                        }
                    }
                }

                if (nNearestIndex != -1)
                {
                    Transform swapTransform = oTile.VehicleSwapPoints[nNearestIndex].transform;

                    // The listener is reset to the state saved in Start before being moved to the
                    // swap point.
                    m_oBonusListenerInstance.SetActive(true);
                    GameObjectRestoreBehaviour.RestoreObjectState(m_oBonusListenerInstance);
                    m_oBonusListenerInstance.transform.position = swapTransform.position;

                    // The listener faces along the player's travel; the swap point's forward is
                    // reversed when it points against the player.
                    Vector3 vForward = LevelManager.GetPlayer1().transform.forward;
                    float fDirectionCompareResult = Vector3.Dot(vForward, swapTransform.forward);
                    if (fDirectionCompareResult < 0.0f)
                    {
                        m_oBonusListenerInstance.transform.rotation = Quaternion.LookRotation(-swapTransform.forward);
                    }
                    else
                    {
                        m_oBonusListenerInstance.transform.rotation = swapTransform.rotation;
                    }

                    // Includes inactive children so every listener part is told it was placed.
                    VehicleSwapListenerBase[] oListenerComponents = m_oBonusListenerInstance.GetComponentsInChildren<VehicleSwapListenerBase>(true);
                    if(oListenerComponents != null)
                    {
                        for(int i = 0, c = oListenerComponents.Length; i < c; i++)
                        {
                            oListenerComponents[i].OnPlaced();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// On a newly entered tile, places the boat listener at the first boat swap point and remembers
    /// the tile. Re-entering that same tile only reactivates the listener, since OnTileExited hides
    /// all listeners.
    /// </summary>
    private void CheckForBoatSwap(TrackTile oTile)
    {
        if (oTile != m_oLastBoatTile)
        {
            int nNumSwapPoints = oTile.NumVehicleSwapPoints;

            if (nNumSwapPoints > 0)
            {
                for (int i = 0; i < nNumSwapPoints; i++)
                {
                    VehicleSwapPoint swapPoint = oTile.VehicleSwapPoints[i];
                    if (swapPoint.VehicleType == EVehicleType.k_eBoat)
                    {
                        m_oBoatListenerInstance.SetActive(true);

                        Transform swapTransform = swapPoint.transform;
                        m_oBoatListenerInstance.transform.position = swapTransform.position;
                        m_oBoatListenerInstance.transform.rotation = swapTransform.rotation;

                        VehicleSwapListenerBase[] oListenerComponents = m_oBoatListenerInstance.GetComponentsInChildren<VehicleSwapListenerBase>(true);
                        if (oListenerComponents != null)
                        {
                            for (int j = 0, c = oListenerComponents.Length; j < c; j++)
                            {
                                oListenerComponents[j].OnPlaced();
                            }
                        }

                        m_oLastBoatTile = oTile;
                        break;
                    }
                }
            }
        }
        else
        {
            m_oBoatListenerInstance.SetActive(true);
        }
    }

    /// <summary>
    /// If the tank listener was showing, an untriggered one sets the countdown to 1 so the next
    /// tile tries again. A triggered one draws a new random countdown. All listeners are hidden on
    /// every exit.
    /// </summary>
    private void OnTileExited(object sender, TileRandomiser.TileEventArgs args)
    {
        if(!m_bDeactivatedVehicles)
        {
            return;
        }

        if (m_eVehicleType != EVehicleType.k_eBonus)
        {
            if (m_oBonusListenerInstance != null && m_oBonusListenerInstance.activeSelf)
            {
                VehicleSwapListener oListener = m_oBonusListenerInstance.GetComponentInChildren<VehicleSwapListener>();
                if(oListener != null && oListener.Triggered)
                {
                    m_nBonusDropTileCount = UnityEngine.Random.Range(m_nMinNumTilesUntilBonusDrop,
                                                                        m_nMaxNumTilesUntilBonusDrop);
                }
                else
                {
                    m_nBonusDropTileCount = 1;
                }
            }
        }

        DeactivateAllListeners();
    }

    /// <summary>
    /// Results go into the caches at the enum index; a slot is left unchanged when loading fails.
    /// </summary>
    private void InstantiateSwap(EVehicleType eVehicleType, string sVehiclePrefab, Vector3 vVehiclePosition, string sListenerPrefab, Vector3 vListenerPosition)
    {
        GameObject oVehicleInstance = InstantiateInstance(sVehiclePrefab, vVehiclePosition, Quaternion.identity);
        if (oVehicleInstance != null)
        {
            m_oVehicleCache[(int)eVehicleType] = oVehicleInstance;
        }

        GameObject oListenerInstance = InstantiateInstance(sListenerPrefab, vListenerPosition, Quaternion.identity);
        if (oListenerInstance != null)
        {
            m_oListenerCache[(int)eVehicleType] = oListenerInstance;
        }
    }

    /// <summary>
    /// Loads by Resources path and parents the instance under the swap root. Returns null for an
    /// empty name, a missing prefab or a failed instantiate.
    /// </summary>
    private GameObject InstantiateInstance(string sPrefab, Vector3 vPosition, Quaternion qRotation)
    {
        if(String.IsNullOrEmpty(sPrefab))
        {
            return null;
        }

        GameObject oPrefab = (GameObject)Resources.Load(sPrefab, typeof(GameObject));
        if(oPrefab != null)
        {
            GameObject oInstance = Instantiate(oPrefab, vPosition, qRotation) as GameObject;
            if(oInstance != null)
            {
                oInstance.transform.parent = m_vehicleSwapRoot.transform;
                return oInstance;
            }
        }

        return null;
    }

    /// <summary>
    /// The pose is set before activation, so the vehicle appears at its new place.
    /// </summary>
    private GameObject ActivateCachedVehicle(GameObject oVehicle, Vector3 vPosition, Quaternion qRotation)
    {
        oVehicle.transform.position = vPosition;
        oVehicle.transform.rotation = qRotation;
        oVehicle.SetActive(true);

        return oVehicle;
    }

    /// <summary>
    /// Loops over the fixed type count; null or already hidden entries are skipped.
    /// </summary>
    private void DeactivateAllVehicles()
    {
        if(m_oVehicleCache != null)
        {
            for (int i = 0; i < k_nNumVehicleTypes; i++)
            {
                if (m_oVehicleCache[i] != null && m_oVehicleCache[i].activeSelf)
                {
                    m_oVehicleCache[i].SetActive(false);
                }
            }
        }
    }
    
    private void DeactivateAllListeners()
    {
        if(m_oListenerCache != null)
        {
            for (int i = 0; i < k_nNumVehicleTypes; i++)
            {
                if (m_oListenerCache[i] != null && m_oListenerCache[i].activeSelf)
                {
                    m_oListenerCache[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Only the push control type is supported, and its state is read from the follow control.
    /// Other types log a warning and keep the values saved before.
    /// </summary>
    private void SaveControlData(GameObject oPlayer)
    {
        ControlManager oControlManager = oPlayer.GetComponent<ControlManager>();
        if(oControlManager)
        {
            switch(ZalnoviaSingleton<GameManager>.Get.ControlType)
            {
                case GameManager.EControlType.kPush:
                    TouchFollowControl oTouchFollowControlComponent = oControlManager.GetControl(GameManager.EControlType.kFollow) as TouchFollowControl;
                    if(oTouchFollowControlComponent)
                    {
                        m_bSavedValidFirstTouch = oTouchFollowControlComponent.ValidFirstTouch;
                        m_nSavedFollowFingerID = oTouchFollowControlComponent.FollowFingerID;
                    }
                    break;

                default:
                    Debug.LogWarning("SaveControlData - Unsupported control type: " + ZalnoviaSingleton<GameManager>.Get.ControlType);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes the values from the last SaveControlData to the new vehicle's follow control.
    /// Unsupported types only log a warning.
    /// </summary>
    private void TransferControlData(GameObject oPlayer)
    {
        ControlManager oControlManager = oPlayer.GetComponent<ControlManager>();
        if(oControlManager)
        {
            switch(ZalnoviaSingleton<GameManager>.Get.ControlType)
            {
                case GameManager.EControlType.kPush:
                    TouchFollowControl oTouchFollowControlComponent = oControlManager.GetControl(GameManager.EControlType.kFollow) as TouchFollowControl;
                    if(oTouchFollowControlComponent)
                    {
                        oTouchFollowControlComponent.ValidFirstTouch = m_bSavedValidFirstTouch;
                        oTouchFollowControlComponent.FollowFingerID = m_nSavedFollowFingerID;
                    }
                    break;

                default:
                    Debug.LogWarning("TransferControlData - Unsupported control type: " + ZalnoviaSingleton<GameManager>.Get.ControlType);
                    break;
            }
        }

    }
}
