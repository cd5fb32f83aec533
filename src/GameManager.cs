/*
 * The game's state that lasts across scenes: which kind of level is being played, the player's
 * saved progress (wanted level, rank and rank points, vehicles bought with their skins and stat
 * levels, races completed, currency balances, one-off purchases and popups seen) and the design
 * data it rests on (vehicles, upgrade levels, ranks, race tiers and shop products, shipped in
 * Resources/GameData.txt; single prices and limits are inspector values). It also shows the
 * game's popups from the PopupDefs under m_popupMessageDefs, and spends currency or sends the
 * player to the shop when there is not enough.
 *
 * The wanted level rises through WantedLevel and drops by one star every m_nWantedStarRechargeTime
 * minutes after its last change, even while the game is closed; a bribe clears it and a lawyer
 * raises the maximum by one. Every progress change is saved through ZalnoviaPlayerPrefs at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class GameManager : ZalnoviaSingleton<GameManager>
{
	public enum ELevelType
	{
		k_eEscape,
		k_eRace,
		k_eAsyncRace
	}

	public enum EControlType
	{
		kPush,
		kFollow,
		kDraw,
		kGesture,
		kTilt,
		kDPad,
		kJoyStick
	}

	public enum ECurrency
	{
		k_eSmashBucks,
		k_eBanditChips,
		k_eOmniums
	}

	public enum EPowerType
	{
		k_eCarPowerupRam,
		k_eCarPowerupBoost,
		k_eCarPowerupStunner,
		k_eCarPowerupOilSlick,
		k_eCarPowerupSonicBoom,
		k_eElectrifiedChassis,
		k_eSonicRepulser,
		k_eRunFlatTyres,
		k_eTankKeys
	}

	[Serializable]
	public class CurrencyAmount
	{
		static readonly string[] ms_storeCurrencyStrings = { "SmashBucks", "BanditChips", "Omniums" };
		static readonly string[] ms_formatKeys = { "SMASH_BUCKS_FORMAT", "BANDIT_CHIPS_FORMAT", "OMNIUMS_FORMAT" };

		public int m_nAmount;
		public ECurrency m_eCurrency;

		public CurrencyAmount(int nAmount, ECurrency eCurrency)
		{
			m_nAmount = nAmount;
			m_eCurrency = eCurrency;
		}

		/// <summary>
		/// The name the store keeps this currency's balance under.
		/// </summary>
		public string GetStoreCurrencyString()
		{
			return ms_storeCurrencyStrings[(int)m_eCurrency];
		}

		/// <summary>
		/// The amount in the currency's own format, as the currency displays show balances.
		/// </summary>
		public override string ToString()
		{
			return string.Format(ZalnoviaCore.Localise(ms_formatKeys[(int)m_eCurrency], k_sFrontEndSheet), m_nAmount);
		}

		/// <summary>
		/// As ToString, with only the number coloured (an NGUI colour code, e.g. "ff8000"), so that
		/// a currency symbol in the format keeps its own colours on a white label.
		/// </summary>
		public string ToStringColour(string sHexColour)
		{
			return string.Format(ZalnoviaCore.Localise(ms_formatKeys[(int)m_eCurrency], k_sFrontEndSheet), "[" + sHexColour + "]" + m_nAmount + "[-]");
		}

		public static ECurrency Parse(string sStoreCurrency)
		{
			return (ECurrency)Array.IndexOf(ms_storeCurrencyStrings, sStoreCurrency);
		}
	}

	/// <summary>
	/// One vehicle stat the player can upgrade: its level (0 to maxValue, saved by the upgrade
	/// screen under "<gameItemId>_stat_<stat>"), the price of the next level and the pips drawn lit
	/// beyond the upgrades for the vehicle's own quality.
	/// </summary>
	public class UpgradeableStat
	{
		int m_nCurrentValue;
		int m_nFudgedPips;
		int[] m_upgradeCosts;

		public UpgradeableStat(int nCurrentValue, int nFudgedPips, int[] upgradeCosts)
		{
			m_upgradeCosts = upgradeCosts;
			m_nFudgedPips = nFudgedPips;
			m_nCurrentValue = Mathf.Clamp(nCurrentValue, 0, maxValue);
		}

		public int currentValue
		{
			get { return m_nCurrentValue; }
			set { m_nCurrentValue = value; }
		}

		public int maxValue { get { return m_upgradeCosts.Length; } }
		public int fudgedPips { get { return m_nFudgedPips; } }

		public CurrencyAmount upgradeCost
		{
			get { return new CurrencyAmount(m_upgradeCosts[Mathf.Min(m_nCurrentValue, maxValue - 1)], ECurrency.k_eSmashBucks); }
		}
	}

	/// <summary>
	/// The values a vehicle's stats reach at one upgrade level, and that level's price.
	/// </summary>
	public class CarStatLevel
	{
		public float m_fTopSpeedMPH;
		public int m_nStrength;
		public float m_fSteeringScale;
		public int m_nUpgradeCost;
	}

	public class VehicleDef
	{
		public enum ESkin
		{
			k_eDefault,
			k_eGold
		}

		public string m_sName;
		public string m_sGameItemId;
		public string m_sPrefabName;
		public int m_nTier;
		public CurrencyAmount m_cost;
		public EPowerType[] m_powers;
		/// <summary>
		/// Level 0 is the base; m_carStatLevels[n - 1] holds the values after n upgrades.
		/// </summary>
		public CarStatLevel m_baseLevel;
		public CarStatLevel[] m_carStatLevels;
		public UpgradeableStat m_speedStat;
		public UpgradeableStat m_strengthStat;
		public UpgradeableStat m_handlingStat;

		public bool hasBeenPurchased
		{
			get { return m_cost.m_nAmount == 0 || ZalnoviaPlayerPrefs.GetInt(m_sGameItemId + "_purchased", 0) == 1; }
			set { ZalnoviaPlayerPrefs.SetInt(m_sGameItemId + "_purchased", value ? 1 : 0); }
		}

		public ESkin currentSkinID
		{
			get { return (ESkin)ZalnoviaPlayerPrefs.GetInt(m_sGameItemId + "_skin", 0); }
			set { ZalnoviaPlayerPrefs.SetInt(m_sGameItemId + "_skin", (int)value); }
		}

		public CarStatLevel GetLevel(UpgradeableStat stat)
		{
			return (stat.currentValue == 0) ? m_baseLevel : m_carStatLevels[stat.currentValue - 1];
		}

		public bool IsFullyUpgraded()
		{
			return m_speedStat.currentValue == m_speedStat.maxValue && m_strengthStat.currentValue == m_strengthStat.maxValue &&
				m_handlingStat.currentValue == m_handlingStat.maxValue;
		}

		public bool IsRaceComplete(int nRaceIndex)
		{
			return ZalnoviaPlayerPrefs.GetInt(m_sGameItemId + "_race_" + nRaceIndex, 0) == 1;
		}

		public void SetRaceComplete(int nRaceIndex, bool bComplete)
		{
			ZalnoviaPlayerPrefs.SetInt(m_sGameItemId + "_race_" + nRaceIndex, bComplete ? 1 : 0);
		}

		/// <summary>
		/// Whether this vehicle has won every race of the race tier matching its own tier.
		/// </summary>
		public bool AreAllRacesComplete()
		{
			foreach (RaceModeTier tier in Get.m_raceModeTiers)
			{
				if (tier.m_nTier == m_nTier)
				{
					foreach (RaceDetails race in tier.m_races)
					{
						if (!IsRaceComplete(race.m_nRaceIndex))
						{
							return false;
						}
					}
					return tier.m_races.Length > 0;
				}
			}
			return false;
		}
	}

	public class RaceDetails
	{
		/// <summary>
		/// Unique over all tiers.
		/// </summary>
		public int m_nRaceIndex;
		public string m_sTrackName;
		public CurrencyAmount m_reward;
		/// <summary>
		/// One per AI racer of the track; a 0 keeps that racer's own value.
		/// </summary>
		public PremadeTrack.VehicleStats[] m_overrideStats;

		public bool isCompleted
		{
			get { return ZalnoviaPlayerPrefs.GetInt("Race_" + m_nRaceIndex + "_completed", 0) == 1; }
			set { ZalnoviaPlayerPrefs.SetInt("Race_" + m_nRaceIndex + "_completed", value ? 1 : 0); }
		}
	}

	public class RaceModeTier
	{
		public int m_nTier;
		public int m_nUseIconsFromTier;
		public string m_sTierName;
		public RaceDetails[] m_races;

		public string tierName { get { return m_sTierName; } }

		public RaceDetails GetRaceDetails(int nRace)
		{
			return (nRace >= 0 && nRace < m_races.Length) ? m_races[nRace] : null;
		}

		/// <summary>
		/// Races open in order: the first always, each later one once the one before is won.
		/// </summary>
		public bool IsRacePlayable(int nRace)
		{
			return nRace == 0 || (nRace > 0 && nRace < m_races.Length && m_races[nRace - 1].isCompleted);
		}

		public bool AreAllRacesComplete()
		{
			foreach (RaceDetails race in m_races)
			{
				if (!race.isCompleted)
				{
					return false;
				}
			}
			return true;
		}

		public override string ToString()
		{
			return m_nTier.ToString();
		}
	}

	public class RankDef
	{
		public int m_nPointsToNextRank;
		public int m_nReward;
	}

	/// <summary>
	/// How the shop shows a store product, and its time-limited offers (periods named in
	/// TimedContentManager; a special offer without a period always runs).
	/// </summary>
	public class ExtraProductData
	{
		public bool m_displayInShop;
		public int m_gridPriority;
		public string m_displaySpriteName;
		public string m_specialOfferString;
		public int oldQuantity;
		public int m_specialOfferQuantity;
		public string m_specialOfferTimePeriod;
		public int m_tierBoostOfferQuantity;
		public string m_tierBoostOfferTimePeriod;
		public int m_nActiveOfferQuantity;

		/// <summary>
		/// The offer quantity found by the last RefreshExpiredSpecialOffers, 0 for none.
		/// </summary>
		public int GetSpecialOfferQuantity()
		{
			return m_nActiveOfferQuantity;
		}

		public void RefreshOffer()
		{
			TimedContentManager timedContent = ZalnoviaSingleton<TimedContentManager>.Get;
			if (m_tierBoostOfferQuantity != 0 && !string.IsNullOrEmpty(m_tierBoostOfferTimePeriod) && timedContent.IsWithinTimePeriod(m_tierBoostOfferTimePeriod))
			{
				m_nActiveOfferQuantity = m_tierBoostOfferQuantity;
			}
			else if (m_specialOfferQuantity != 0 && (string.IsNullOrEmpty(m_specialOfferTimePeriod) || timedContent.IsWithinTimePeriod(m_specialOfferTimePeriod)))
			{
				m_nActiveOfferQuantity = m_specialOfferQuantity;
			}
			else
			{
				m_nActiveOfferQuantity = 0;
			}
		}
	}

	const string k_sFrontEndSheet = "FrontEnd";
	const string k_sPopupSheet = "Popups";
	const string k_sDataPath = "GameData";
	const string k_sStarterBundleItem = "starter_bundle_1";
	const string k_sAdBlockerItem = "ad_blocker";

	public int m_nMaxWantedLevel = 5;
	/// <summary>
	/// Minutes for one wanted star to wear off.
	/// </summary>
	public int m_nWantedStarRechargeTime = 30;
	public CurrencyAmount m_lawyerCost = new CurrencyAmount(100, ECurrency.k_eBanditChips);
	public CurrencyAmount m_bribeCost = new CurrencyAmount(20, ECurrency.k_eBanditChips);
	public CurrencyAmount m_facebookLikeReward = new CurrencyAmount(1000, ECurrency.k_eSmashBucks);
	public int m_nStarterBundleSmashBucks = 20000;
	public int m_nStarterBundleBanditChips = 50;
	public bool m_bDebugGUIOn = false;

	public PopupMessageDefs m_popupMessageDefs;
	public GameObject m_popupRoot;
	public UILabel m_popupTitleLabel;
	public UILabel m_popupBodyLabel;
	public UISprite m_popupIcon;
	public GameObject m_popupButtonA;
	public GameObject m_popupButtonB;
	public UIShopFrontEnd m_shopFrontEnd;
	public GameObject m_optionsScreen;

	public RankDef[] m_ranks;

	static int ms_nPlatformPowerIndex = -1;

	VehicleDef[] m_vehicles;
	RaceModeTier[] m_raceModeTiers;
	Dictionary<string, ExtraProductData> m_extraProductData = new Dictionary<string, ExtraProductData>();

	ELevelType m_eCurrentLevelType = ELevelType.k_eEscape;
	int m_nCurrentVehicle = 0;
	bool m_bVehicleIndexSetExternally = false;
	bool m_bForceTutorialStart = false;
	int m_nWantedLevel = 0;
	DateTime m_wantedLevelTimestamp = DateTime.Now;
	int m_nPlayerRank = 1;
	int m_nPointsEarnedThisRank = 0;
	int m_nNumAppStarts = 0;
	float m_fLastMemWarningTime = 0.0f;
	int m_nBackButtonConsumedFrame = -1;
	RaceModeTier m_currentRaceTier = null;
	int m_nCurrentRaceIndex = 0;
	RaceDetails m_raceTrackDetails = null;
	PremadeTrack m_raceTrack = null;

	PopupDef m_currentPopup = null;
	Action m_onPopupButtonA = null;
	Action m_onPopupButtonB = null;

	public event Action<int> WantedLevelChanged;
	public event Action<int> MaxWantedLevelChanged;
	public event Action<int> PlayerRankChanged;
	public event Action<int> PointsEarnedThisRankChanged;

	/// <summary>
	/// 0 for a low power device, up to PlatformupPowerIndices.High, from the device's memory.
	/// </summary>
	public static int PlatformPowerIndex
	{
		get
		{
			if (ms_nPlatformPowerIndex < 0)
			{
				int nMemory = SystemInfo.systemMemorySize;
				ms_nPlatformPowerIndex = (nMemory < 512) ? 0 : (nMemory < 1024) ? 1 : PlatformupPowerIndices.High;
			}
			return ms_nPlatformPowerIndex;
		}
	}

	public ELevelType CurrentLevelType
	{
		get { return m_eCurrentLevelType; }
		set { m_eCurrentLevelType = value; }
	}

	public bool IsInRaceMode()
	{
		return m_eCurrentLevelType == ELevelType.k_eRace || m_eCurrentLevelType == ELevelType.k_eAsyncRace;
	}

	public EControlType ControlType { get { return (EControlType)ZalnoviaPlayerPrefs.GetInt("ControlType", (int)EControlType.kPush); } }
	public bool IsSoundOn { get { return ZalnoviaPlayerPrefs.GetInt("SoundOn", 1) == 1; } }
	public bool IsCameraBehindPlayerOn { get { return ZalnoviaPlayerPrefs.GetInt("CameraBehindPlayer", 0) == 1; } }
	public bool IsDebugGUIOn { get { return m_bDebugGUIOn; } }
	public int NumAppStarts { get { return m_nNumAppStarts; } }
	public float LastMemWarningTime { get { return m_fLastMemWarningTime; } }
	public GameRecord GameRecord { get; set; }

	public bool ForceTutorialStart
	{
		get { return m_bForceTutorialStart; }
		set { m_bForceTutorialStart = value; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		LoadDesignData();
		Tutorial.Init();

		m_nNumAppStarts = ZalnoviaPlayerPrefs.GetInt("NumAppStarts", 0) + 1;
		ZalnoviaPlayerPrefs.SetInt("NumAppStarts", m_nNumAppStarts);
		m_nCurrentVehicle = Mathf.Clamp(ZalnoviaPlayerPrefs.GetInt("CurrentVehicle", 0), 0, m_vehicles.Length - 1);
		m_bVehicleIndexSetExternally = ZalnoviaPlayerPrefs.GetInt("CurrentVehicle", -1) >= 0;
		m_nWantedLevel = ZalnoviaPlayerPrefs.GetInt("WantedLevel", 0);
		string sTimestamp = ZalnoviaPlayerPrefs.GetString("WantedLevelTimestamp", string.Empty);
		m_wantedLevelTimestamp = string.IsNullOrEmpty(sTimestamp) ? DateTime.Now : DateTime.FromBinary(long.Parse(sTimestamp));
		m_nPlayerRank = Mathf.Clamp(ZalnoviaPlayerPrefs.GetInt("PlayerRank", 1), 1, m_ranks.Length - 1);
		m_nPointsEarnedThisRank = ZalnoviaPlayerPrefs.GetInt("PointsEarnedThisRank", 0);

		// The store keeps balances for the session only; they are kept here with the progress.
		ZalnoviaStore store = ZalnoviaSingleton<ZalnoviaStore>.Get;
		foreach (ECurrency eCurrency in Enum.GetValues(typeof(ECurrency)))
		{
			string sCurrency = new CurrencyAmount(0, eCurrency).GetStoreCurrencyString();
			int nChange = ZalnoviaPlayerPrefs.GetInt("Balance_" + sCurrency, 0) - store.GetBalance(sCurrency);
			if (nChange != 0)
			{
				store.CurrencyAddToBalance(sCurrency, nChange, true);
			}
		}
		store.CurrencyBalanceChanged += OnCurrencyBalanceChanged;
		store.PurchaseSucceeded += OnPurchaseSucceeded;
		store.PurchaseFailed += OnPurchaseFailed;

		if (m_popupButtonA != null)
		{
			UIEventListener.Get(m_popupButtonA).onClick += OnPopupButton;
		}
		if (m_popupButtonB != null)
		{
			UIEventListener.Get(m_popupButtonB).onClick += OnPopupButton;
		}
		if (m_popupRoot != null)
		{
			m_popupRoot.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (ZalnoviaSingleton<ZalnoviaStore>.Exists)
		{
			ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged -= OnCurrencyBalanceChanged;
			ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseSucceeded -= OnPurchaseSucceeded;
			ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseFailed -= OnPurchaseFailed;
		}
	}

	void Update()
	{
		// One star wears off per recharge period; after a long absence this catches up a star a
		// frame.
		DateTime nextDrop = m_wantedLevelTimestamp.AddMinutes(m_nWantedStarRechargeTime);
		if (m_nWantedLevel > 0 && DateTime.Now >= nextDrop)
		{
			SetWantedLevel(m_nWantedLevel - 1, nextDrop);
		}
	}

	/// <summary>
	/// Sent by the platform when the device is short of memory; level streaming pauses after it.
	/// </summary>
	void OnMemoryWarning(string sMessage)
	{
		m_fLastMemWarningTime = Time.realtimeSinceStartup;
	}

	public void LoadLevel(string sLevelName)
	{
		HidePopup();
		Application.LoadLevel(sLevelName);
	}

	/// <summary>
	/// Whether the device's back button went down this frame and no one has taken it yet;
	/// bConsume takes it, so that one press acts once.
	/// </summary>
	public bool IsBackButtonPressed(bool bConsume)
	{
		if (!Input.GetKeyDown(KeyCode.Escape) || m_nBackButtonConsumedFrame == Time.frameCount)
		{
			return false;
		}
		if (bConsume)
		{
			m_nBackButtonConsumedFrame = Time.frameCount;
		}
		return true;
	}

	public void HideOptionsScreen()
	{
		if (m_optionsScreen != null)
		{
			m_optionsScreen.SetActive(false);
		}
	}

	// wanted level ===========================================================
	public int WantedLevel
	{
		get { return m_nWantedLevel; }
		set { SetWantedLevel(value, DateTime.Now); }
	}

	public int MaxWantedLevel { get { return m_nMaxWantedLevel + (HasPurchasedLawyer() ? 1 : 0); } }
	public bool IsMaxWantedLevel { get { return m_nWantedLevel >= MaxWantedLevel; } }
	public DateTime WantedLevelTimestamp { get { return m_wantedLevelTimestamp; } }

	void SetWantedLevel(int nWantedLevel, DateTime timestamp)
	{
		nWantedLevel = Mathf.Clamp(nWantedLevel, 0, MaxWantedLevel);
		if (nWantedLevel == m_nWantedLevel)
		{
			return;
		}
		bool bReachedMax = nWantedLevel == MaxWantedLevel;
		m_nWantedLevel = nWantedLevel;
		m_wantedLevelTimestamp = timestamp;
		ZalnoviaPlayerPrefs.SetInt("WantedLevel", m_nWantedLevel);
		ZalnoviaPlayerPrefs.SetString("WantedLevelTimestamp", m_wantedLevelTimestamp.ToBinary().ToString());
		if (bReachedMax)
		{
			ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TimesReachedMaxWanted", 1);
		}
		if (WantedLevelChanged != null)
		{
			WantedLevelChanged(m_nWantedLevel);
		}
	}

	public bool HasPurchasedLawyer()
	{
		return ZalnoviaPlayerPrefs.GetInt("PurchasedLawyer", 0) == 1;
	}

	public void PurchasedLawyer()
	{
		ZalnoviaPlayerPrefs.SetInt("PurchasedLawyer", 1);
		if (MaxWantedLevelChanged != null)
		{
			MaxWantedLevelChanged(MaxWantedLevel);
		}
	}

	public void PurchasedBribe()
	{
		WantedLevel = 0;
	}

	// rank ===================================================================
	public int PlayerRank { get { return m_nPlayerRank; } }
	public int PointsEarnedThisRank { get { return m_nPointsEarnedThisRank; } }

	public int GetPointsToNextRank()
	{
		return m_ranks[m_nPlayerRank].m_nPointsToNextRank;
	}

	/// <summary>
	/// Each scored objective earns a rank point. Enough points move the player up a rank, which
	/// pays that rank's reward in smash bucks; the last rank keeps its points capped.
	/// </summary>
	public void RegisterCompletedObjective(Objective objective)
	{
		m_nPointsEarnedThisRank = Mathf.Min(m_nPointsEarnedThisRank + 1, GetPointsToNextRank());
		if (m_nPointsEarnedThisRank >= GetPointsToNextRank() && m_nPlayerRank < m_ranks.Length - 1)
		{
			int nReward = m_ranks[m_nPlayerRank].m_nReward;
			++m_nPlayerRank;
			m_nPointsEarnedThisRank = 0;
			ZalnoviaPlayerPrefs.SetInt("PlayerRank", m_nPlayerRank);
			ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyAddToBalance("SmashBucks", nReward, true);
			ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TotalSmashBucksEarned", nReward);
			if (PlayerRankChanged != null)
			{
				PlayerRankChanged(m_nPlayerRank);
			}
		}
		ZalnoviaPlayerPrefs.SetInt("PointsEarnedThisRank", m_nPointsEarnedThisRank);
		if (PointsEarnedThisRankChanged != null)
		{
			PointsEarnedThisRankChanged(m_nPointsEarnedThisRank);
		}
	}

	// vehicles ===============================================================
	public int CurrentVehicle
	{
		get { return m_nCurrentVehicle; }
		set
		{
			m_nCurrentVehicle = value;
			m_bVehicleIndexSetExternally = true;
			ZalnoviaPlayerPrefs.SetInt("CurrentVehicle", value);
		}
	}

	/// <summary>
	/// Whether the player has chosen a vehicle, whose stats then replace the level's own car's.
	/// </summary>
	public bool VehicleIndexSetExternally { get { return m_bVehicleIndexSetExternally; } }

	public VehicleDef[] GetVehicleList()
	{
		return m_vehicles;
	}

	public VehicleDef GetCurrentVehicleDef()
	{
		return m_vehicles[m_nCurrentVehicle];
	}

	public VehicleDef GetNamedVehicle(string sName)
	{
		return Array.Find(m_vehicles, oVehicle => oVehicle.m_sName == sName);
	}

	public string GetVehicleName(int nVehicleIndex)
	{
		return m_vehicles[nVehicleIndex].m_sName;
	}

	public string GetCurrentVehicleGamePrefabName()
	{
		return GetCurrentVehicleDef().m_sPrefabName;
	}

	/// <summary>
	/// Props stronger than this stay whole when the vehicle hits them.
	/// </summary>
	public int GetVehicleStrength(int nVehicleIndex)
	{
		VehicleDef oVehicle = m_vehicles[nVehicleIndex];
		return oVehicle.GetLevel(oVehicle.m_strengthStat).m_nStrength;
	}

	public bool DoesPlayerHavePower(EPowerType ePower)
	{
		return Array.IndexOf(GetCurrentVehicleDef().m_powers, ePower) >= 0;
	}

	public int GetNumVehiclesFullyUpgraded()
	{
		return Array.FindAll(m_vehicles, oVehicle => oVehicle.IsFullyUpgraded()).Length;
	}

	/// <summary>
	/// Sets the vehicle's top speed and steering from the upgrade levels of vehicle nVehicleIndex
	/// (-1 for the current vehicle).
	/// </summary>
	public void ApplyStatsToPhysics(GameObject oVehicle, int nVehicleIndex)
	{
		CarPhysics oCarPhysics = oVehicle.GetComponent<CarPhysics>();
		if (oCarPhysics == null)
		{
			return;
		}
		VehicleDef oDef = m_vehicles[(nVehicleIndex < 0) ? m_nCurrentVehicle : nVehicleIndex];
		oCarPhysics.TopSpeedMPH = oDef.GetLevel(oDef.m_speedStat).m_fTopSpeedMPH;
		oCarPhysics.ProportionalSteeringScale = oDef.GetLevel(oDef.m_handlingStat).m_fSteeringScale;
	}

	/// <summary>
	/// Shows the named vehicle on the front end's car select screen.
	/// </summary>
	public void JumpFrontEndToVehicle(string sVehicleName)
	{
		UIFrontEndRoot oFrontEnd = FindObjectOfType(typeof(UIFrontEndRoot)) as UIFrontEndRoot;
		int nVehicleIndex = Array.FindIndex(m_vehicles, oVehicle => oVehicle.m_sName == sVehicleName);
		if (oFrontEnd != null && nVehicleIndex >= 0)
		{
			oFrontEnd.ShowVehicle(nVehicleIndex);
		}
	}

	// races ==================================================================
	public RaceModeTier CurrentRaceTier
	{
		get { return m_currentRaceTier; }
		set { m_currentRaceTier = value; }
	}

	/// <summary>
	/// The race's index within CurrentRaceTier.
	/// </summary>
	public int CurrentRaceIndex
	{
		get { return m_nCurrentRaceIndex; }
		set { m_nCurrentRaceIndex = value; }
	}

	public bool CompletedTierForFirstTime { get; set; }

	public RaceModeTier[] GetRaceModeTiers()
	{
		return m_raceModeTiers;
	}

	public RaceDetails GetCurrentRaceDetails()
	{
		return (m_currentRaceTier != null) ? m_currentRaceTier.GetRaceDetails(m_nCurrentRaceIndex) : null;
	}

	/// <summary>
	/// The current race's track, read from Resources/Tracks/<track name>.txt.
	/// </summary>
	public PremadeTrack RaceTrack
	{
		get
		{
			RaceDetails oRace = GetCurrentRaceDetails();
			if (oRace != m_raceTrackDetails)
			{
				m_raceTrackDetails = oRace;
				m_raceTrack = null;
				TextAsset oTrackData = (oRace != null) ? Resources.Load("Tracks/" + oRace.m_sTrackName, typeof(TextAsset)) as TextAsset : null;
				if (oTrackData != null)
				{
					m_raceTrack = new PremadeTrack();
					m_raceTrack.DeserialiseFromString(oTrackData.text);
				}
			}
			return m_raceTrack;
		}
	}

	/// <summary>
	/// The first win of a race: congratulates the player, specially when it completed a tier.
	/// </summary>
	public void RaceFinishedForFirstTime()
	{
		ShowPopup(CompletedTierForFirstTime ? "RACE_TIER_COMPLETE" : "RACE_FIRST_WIN");
	}

	// currency and shop ======================================================
	public int StarterBundleSmashBucks { get { return m_nStarterBundleSmashBucks; } }
	public int StarterBundleBanditChips { get { return m_nStarterBundleBanditChips; } }
	public bool PurchasedAdBlocker { get { return ZalnoviaPlayerPrefs.GetInt("PurchasedAdBlocker", 0) == 1; } }

	public bool HasDoneIncentivisedFacebookLike
	{
		get { return ZalnoviaPlayerPrefs.GetInt("DoneFacebookLike", 0) == 1; }
		set { ZalnoviaPlayerPrefs.SetInt("DoneFacebookLike", value ? 1 : 0); }
	}

	/// <summary>
	/// Spends the cost and calls onSuccess when the balance covers it. Otherwise shows the
	/// sCancelMessage popup, whose first button opens the shop for that currency and whose second
	/// calls onCancel.
	/// </summary>
	public void SpendOrBuyCurrency(CurrencyAmount cost, string sCancelMessage, Action onSuccess, Action onCancel)
	{
		ZalnoviaStore store = ZalnoviaSingleton<ZalnoviaStore>.Get;
		string sCurrency = cost.GetStoreCurrencyString();
		if (store.GetBalance(sCurrency) >= cost.m_nAmount)
		{
			store.CurrencySubtractFromBalance(sCurrency, cost.m_nAmount, true);
			if (onSuccess != null)
			{
				onSuccess();
			}
		}
		else
		{
			ShowPopup(sCancelMessage, () => OpenShop(cost.m_eCurrency), onCancel);
		}
	}

	void OpenShop(ECurrency eCurrency)
	{
		if (m_shopFrontEnd == null)
		{
			return;
		}
		if (eCurrency == ECurrency.k_eBanditChips)
		{
			m_shopFrontEnd.ShowBanditChipsScreen();
		}
		else
		{
			m_shopFrontEnd.ShowSmashBucksScreen();
		}
	}

	/// <summary>
	/// Counts and reports currency spent on sItem.
	/// </summary>
	public void OnCurrencyPurchaseComplete(CurrencyAmount cost, string sItem)
	{
		ZalnoviaSingleton<StatsManager>.Get.IncrementInt("Total" + cost.GetStoreCurrencyString() + "Spent", cost.m_nAmount);
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("Item", sItem);
		dict.Add("Currency", cost.GetStoreCurrencyString());
		dict.Add("Amount", cost.m_nAmount.ToString());
		ZalnoviaAnalytics.Log("CurrencySpent", dict);
	}

	void OnCurrencyBalanceChanged(string sCurrency, int nAmount, int nChange)
	{
		ZalnoviaPlayerPrefs.SetInt("Balance_" + sCurrency, nAmount);
	}

	public ExtraProductData GetExtraProductData(string sProductID)
	{
		ExtraProductData data;
		m_extraProductData.TryGetValue(sProductID, out data);
		return data;
	}

	public void RefreshExpiredSpecialOffers()
	{
		foreach (ExtraProductData data in m_extraProductData.Values)
		{
			data.RefreshOffer();
		}
	}

	public string GetProductCostString(ZalnoviaStore.Product product)
	{
		return product.m_sPrice;
	}

	public void StartPurchaseStoreProduct(string sProductID)
	{
		ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseProduct(sProductID);
	}

	/// <summary>
	/// Gives what a paid product holds: currency (a running special offer's quantity if any), the
	/// starter bundle's currencies, or no more ads; one-off products leave the shop.
	/// </summary>
	void OnPurchaseSucceeded(ZalnoviaStore.Product product)
	{
		ZalnoviaStore store = ZalnoviaSingleton<ZalnoviaStore>.Get;
		if (product.m_sGameItem == "SmashBucks" || product.m_sGameItem == "BanditChips")
		{
			ExtraProductData data = GetExtraProductData(product.m_sProductIdentifier);
			int nOffer = (data != null) ? data.GetSpecialOfferQuantity() : 0;
			store.CurrencyAddToBalance(product.m_sGameItem, (nOffer != 0) ? nOffer : product.m_nQuantity, true);
		}
		else if (product.m_sGameItem == k_sStarterBundleItem)
		{
			store.CurrencyAddToBalance("SmashBucks", m_nStarterBundleSmashBucks, true);
			store.CurrencyAddToBalance("BanditChips", m_nStarterBundleBanditChips, true);
			ZalnoviaPlayerPrefs.SetInt("StarterBundlePurchased", 1);
			if (m_shopFrontEnd != null)
			{
				m_shopFrontEnd.RemoveStarterBundleFromShop();
			}
		}
		else if (product.m_sGameItem == k_sAdBlockerItem)
		{
			ZalnoviaPlayerPrefs.SetInt("PurchasedAdBlocker", 1);
			if (m_shopFrontEnd != null)
			{
				m_shopFrontEnd.RemoveAdBlockerFromShop();
			}
		}
		ZalnoviaAnalytics.Log("Purchase_" + product.m_sProductIdentifier);
	}

	void OnPurchaseFailed(string sProductIdentifier, string sError)
	{
		ShowAppStoreMessage("PURCHASE_FAILED", true);
	}

	/// <summary>
	/// Hides the banner ad during play, for players who still see ads.
	/// </summary>
	public void HideBannerAdIfRequired()
	{
		if (!PurchasedAdBlocker)
		{
			ZalnoviaSingleton<ZalnoviaAds>.Get.HideBannerAd();
		}
	}

	/// <summary>
	/// Reports the front-end screen now showing to analytics.
	/// </summary>
	public void LogActiveScreen()
	{
		UIFrontEndRoot oFrontEnd = FindObjectOfType(typeof(UIFrontEndRoot)) as UIFrontEndRoot;
		if (oFrontEnd != null)
		{
			ZalnoviaSingleton<ZalnoviaAnalytics>.Get.LogScreen(oFrontEnd.CurrentScreen.ToString());
		}
	}

	// popups =================================================================
	/// <summary>
	/// Shows the popup defined by the PopupDef with this ID. Its buttons hide it (unless it says
	/// to stay) and then call onButtonA or onButtonB. A popup that does not appear (unknown, seen
	/// before and not repeating, or its stat prerequisite unmet) does what its def says instead,
	/// by default button A's action.
	/// </summary>
	public void ShowPopup(string sPopupID, Action onButtonA = null, Action onButtonB = null)
	{
		PopupDef def = FindPopupDef(sPopupID);
		if (def == null || !ShouldPopupAppear(def))
		{
			PopupDef.IfPopupDoesntAppear eAction = (def != null) ? def.m_ifPopupDoesntAppear : PopupDef.IfPopupDoesntAppear.k_eDoButtonA;
			Action action = (eAction == PopupDef.IfPopupDoesntAppear.k_eDoButtonA) ? onButtonA : (eAction == PopupDef.IfPopupDoesntAppear.k_eDoButtonB) ? onButtonB : null;
			if (action != null)
			{
				action();
			}
			return;
		}
		SetPopupHasBeenShown(sPopupID, true);
		m_currentPopup = def;
		DisplayPopup(Localise(def.m_sTitle), Localise(def.m_sBody), Localise(def.m_sButtonA), Localise(def.m_sButtonB), def.m_sIcon, onButtonA, onButtonB);
	}

	/// <summary>
	/// A plain message with one OK button, as the app store's own alerts look.
	/// </summary>
	public void ShowAppStoreMessage(string sMessage, bool bLocalise)
	{
		m_currentPopup = null;
		DisplayPopup(null, bLocalise ? Localise(sMessage) : sMessage, Localise("OK"), null, null, null, null);
	}

	/// <summary>
	/// Fills the showing popup's body format (e.g. "You earned {0}!") with the arguments.
	/// </summary>
	public void FormatPopupBody(string sPopupID, params object[] args)
	{
		if (IsPopupVisible() && m_currentPopup != null && m_currentPopup.m_sPopupID == sPopupID && m_popupBodyLabel != null)
		{
			m_popupBodyLabel.text = string.Format(Localise(m_currentPopup.m_sBody), args);
		}
	}

	public bool IsPopupVisible()
	{
		return m_popupRoot != null && m_popupRoot.activeSelf;
	}

	public void HidePopup()
	{
		if (m_popupRoot != null)
		{
			m_popupRoot.SetActive(false);
		}
	}

	public bool HasPopupBeenShown(string sPopupID)
	{
		return ZalnoviaPlayerPrefs.GetInt("PopupShown_" + sPopupID, 0) == 1;
	}

	public void SetPopupHasBeenShown(string sPopupID, bool bShown)
	{
		ZalnoviaPlayerPrefs.SetInt("PopupShown_" + sPopupID, bShown ? 1 : 0);
	}

	PopupDef FindPopupDef(string sPopupID)
	{
		if (m_popupMessageDefs != null)
		{
			foreach (PopupDef def in m_popupMessageDefs.GetComponentsInChildren<PopupDef>(true))
			{
				if (def.m_sPopupID == sPopupID)
				{
					return def;
				}
			}
		}
		return null;
	}

	bool ShouldPopupAppear(PopupDef def)
	{
		if (m_popupRoot == null || (!def.m_bMessageRepeats && HasPopupBeenShown(def.m_sPopupID)))
		{
			return false;
		}
		if (string.IsNullOrEmpty(def.m_sStatPrerequisiteName))
		{
			return true;
		}
		int nStat = ZalnoviaSingleton<StatsManager>.Get.GetInt(def.m_sStatPrerequisiteName, 0);
		if (def.m_bRepeatEveryXTimes)
		{
			return nStat > 0 && def.m_nStatPrerequisiteValue > 0 && nStat % def.m_nStatPrerequisiteValue == 0;
		}
		return nStat >= def.m_nStatPrerequisiteValue;
	}

	void DisplayPopup(string sTitle, string sBody, string sButtonA, string sButtonB, string sIcon, Action onButtonA, Action onButtonB)
	{
		if (m_popupRoot == null)
		{
			return;
		}
		m_onPopupButtonA = onButtonA;
		m_onPopupButtonB = onButtonB;
		m_popupRoot.SetActive(true);
		SetPopupLabel(m_popupTitleLabel, sTitle);
		SetPopupLabel(m_popupBodyLabel, sBody);
		if (m_popupIcon != null)
		{
			m_popupIcon.gameObject.SetActive(!string.IsNullOrEmpty(sIcon));
			m_popupIcon.spriteName = sIcon;
		}
		SetPopupButton(m_popupButtonA, sButtonA);
		SetPopupButton(m_popupButtonB, sButtonB);
	}

	void SetPopupLabel(UILabel oLabel, string sText)
	{
		if (oLabel != null)
		{
			oLabel.gameObject.SetActive(!string.IsNullOrEmpty(sText));
			oLabel.text = sText;
		}
	}

	static string Localise(string sKey)
	{
		return string.IsNullOrEmpty(sKey) ? null : ZalnoviaCore.Localise(sKey, k_sPopupSheet);
	}

	void SetPopupButton(GameObject oButton, string sText)
	{
		if (oButton != null)
		{
			oButton.SetActive(!string.IsNullOrEmpty(sText));
			SetPopupLabel(oButton.GetComponentInChildren<UILabel>(), sText);
		}
	}

	void OnPopupButton(GameObject oButton)
	{
		Action action = (oButton == m_popupButtonA) ? m_onPopupButtonA : m_onPopupButtonB;
		if (m_currentPopup == null || !m_currentPopup.m_bStayActiveAfterButtonPress)
		{
			HidePopup();
		}
		if (action != null)
		{
			action();
		}
	}

	// design data ============================================================
	/// <summary>
	/// Reads Resources/GameData.txt: one record a line, its kind first (see the file's comments).
	/// </summary>
	void LoadDesignData()
	{
		List<VehicleDef> vehicles = new List<VehicleDef>();
		List<CarStatLevel> levels = new List<CarStatLevel>();
		List<RaceModeTier> tiers = new List<RaceModeTier>();
		List<RaceDetails> races = new List<RaceDetails>();
		List<PremadeTrack.VehicleStats> racers = new List<PremadeTrack.VehicleStats>();
		List<RankDef> ranks = new List<RankDef>();
		ranks.Add(new RankDef());
		int[] pips = null;
		int nNumRaces = 0;

		TextAsset oData = Resources.Load(k_sDataPath, typeof(TextAsset)) as TextAsset;
		string[] lines = (oData != null) ? oData.text.Split('\n') : new string[0];
		for (int nLine = 0; nLine <= lines.Length; ++nLine)
		{
			string[] f = (nLine < lines.Length) ? lines[nLine].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "end" };
			if (f.Length == 0 || f[0].StartsWith("#"))
			{
				continue;
			}
			// A new record closes the lists of the vehicle, race and tier before it.
			if (f[0] != "level" && vehicles.Count > 0 && pips != null)
			{
				FinishVehicle(vehicles[vehicles.Count - 1], levels, pips);
				pips = null;
			}
			if (f[0] != "racer" && races.Count > 0 && racers != null)
			{
				races[races.Count - 1].m_overrideStats = racers.ToArray();
				racers = null;
			}
			if ((f[0] == "tier" || f[0] == "end") && tiers.Count > 0 && races != null)
			{
				tiers[tiers.Count - 1].m_races = races.ToArray();
			}
			switch (f[0])
			{
				case "rank":
					ranks.Add(new RankDef { m_nPointsToNextRank = int.Parse(f[1]), m_nReward = int.Parse(f[2]) });
					break;
				case "vehicle":
					VehicleDef oVehicle = new VehicleDef { m_sName = f[1], m_sGameItemId = f[2], m_sPrefabName = f[3], m_nTier = int.Parse(f[4]),
						m_cost = new CurrencyAmount(int.Parse(f[5]), CurrencyAmount.Parse(f[6])),
						m_baseLevel = new CarStatLevel { m_fTopSpeedMPH = Float(f[7]), m_nStrength = int.Parse(f[8]), m_fSteeringScale = Float(f[9]) } };
					pips = new int[] { int.Parse(f[10]), int.Parse(f[11]), int.Parse(f[12]) };
					oVehicle.m_powers = (f[13] == "-") ? new EPowerType[0] : Array.ConvertAll(f[13].Split(','), s => (EPowerType)Enum.Parse(typeof(EPowerType), "k_e" + s));
					vehicles.Add(oVehicle);
					levels.Clear();
					break;
				case "level":
					levels.Add(new CarStatLevel { m_fTopSpeedMPH = Float(f[1]), m_nStrength = int.Parse(f[2]), m_fSteeringScale = Float(f[3]), m_nUpgradeCost = int.Parse(f[4]) });
					break;
				case "tier":
					tiers.Add(new RaceModeTier { m_nTier = int.Parse(f[1]), m_nUseIconsFromTier = int.Parse(f[2]), m_sTierName = f[3] });
					races = new List<RaceDetails>();
					break;
				case "race":
					races.Add(new RaceDetails { m_nRaceIndex = nNumRaces++, m_sTrackName = f[1], m_reward = new CurrencyAmount(int.Parse(f[2]), CurrencyAmount.Parse(f[3])) });
					racers = new List<PremadeTrack.VehicleStats>();
					break;
				case "racer":
					racers.Add(new PremadeTrack.VehicleStats { m_fTopSpeedMPH = Float(f[1]), m_fTopSpeedAccelTime = Float(f[2]), m_fFrictionMultiplier = Float(f[3]), m_fSteeringScale = Float(f[4]) });
					break;
				case "product":
					ExtraProductData oProduct = new ExtraProductData { m_displayInShop = f[2] == "1", m_gridPriority = int.Parse(f[3]), m_displaySpriteName = f[4],
						oldQuantity = int.Parse(f[5]), m_specialOfferQuantity = int.Parse(f[6]), m_specialOfferTimePeriod = Dash(f[7]),
						m_tierBoostOfferQuantity = int.Parse(f[8]), m_tierBoostOfferTimePeriod = Dash(f[9]), m_specialOfferString = Dash(f[10]) };
					oProduct.RefreshOffer();
					m_extraProductData[f[1]] = oProduct;
					break;
			}
		}
		m_vehicles = vehicles.ToArray();
		m_raceModeTiers = tiers.ToArray();
		m_ranks = ranks.ToArray();
	}

	static void FinishVehicle(VehicleDef oVehicle, List<CarStatLevel> levels, int[] pips)
	{
		oVehicle.m_carStatLevels = levels.ToArray();
		int[] costs = levels.ConvertAll(oLevel => oLevel.m_nUpgradeCost).ToArray();
		string sKey = oVehicle.m_sGameItemId + "_stat_";
		oVehicle.m_speedStat = new UpgradeableStat(ZalnoviaPlayerPrefs.GetInt(sKey + "speed", 0), pips[0], costs);
		oVehicle.m_strengthStat = new UpgradeableStat(ZalnoviaPlayerPrefs.GetInt(sKey + "strength", 0), pips[1], costs);
		oVehicle.m_handlingStat = new UpgradeableStat(ZalnoviaPlayerPrefs.GetInt(sKey + "handling", 0), pips[2], costs);
	}

	static float Float(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static string Dash(string s)
	{
		return (s == "-") ? null : s;
	}
}
