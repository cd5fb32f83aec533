// The boot scene: what the game needs from its first frame, then the front end, loaded as the game
// loads levels. GameManager keeps itself (and so its children: the popup, the popup definitions and
// the objectives) across level loads.
using UnityEngine;

public static partial class Scenes
{
	static void BuildBoot()
	{
		GameObject manager = new GameObject("GameManager");
		GameManager gameManager = manager.AddComponent<GameManager>();
		GameObject popup = gameManager.m_popupRoot = Node(manager, "PopupRoot");
		gameManager.m_popupTitleLabel = Label(popup, "PopupTitle", "");
		gameManager.m_popupBodyLabel = Label(popup, "PopupBody", "");
		gameManager.m_popupIcon = Sprite(popup, "PopupIcon", "");
		gameManager.m_popupButtonA = Button(popup, "PopupButtonA", "");
		gameManager.m_popupButtonB = Button(popup, "PopupButtonB", "");

		// One PopupDef per popup the game shows: texts "<ID>_TITLE" and "<ID>_BODY" of the Popups
		// sheet; tips show once, answers to the player's actions every time.
		gameManager.m_popupMessageDefs = Add<PopupMessageDefs>(manager, "PopupMessageDefs");
		foreach (string sID in new[] { "FACEBOOK_LIKE_INTRO", "JAIL_MAX_WANTED_2", "JAIL_MAX_WANTED_3", "A_TEAM_BOAT_1", "A_TEAM_BOAT_2", "WATER_INTRO", "UPGRADE_SPEED", "UPGRADE_STRENGTH", "UPGRADE_HANDLING", "CAR_UPGRADE_3", "FIRST_15_1", "FIRST_15_2" })
		{
			Popup(gameManager.m_popupMessageDefs.gameObject, sID, false, sID == "FACEBOOK_LIKE_INTRO" ? "CANCEL" : null);
		}
		foreach (string sID in new[] { "ON_FACEBOOK_LIKE", "RACE_FIRST_WIN", "RACE_TIER_COMPLETE", "LAWYER_SALES_PITCH_3" })
		{
			Popup(gameManager.m_popupMessageDefs.gameObject, sID, true, null);
		}
		foreach (string sID in new[] { "CANCEL_MSG_CAR_UPGRADE", "CANCEL_MSG_CAR_PURCHASE", "CANCEL_MSG_LAWYER", "CANCEL_MSG_BRIBE" })
		{
			Popup(gameManager.m_popupMessageDefs.gameObject, sID, true, "CANCEL").m_sButtonA = "SHOP";
		}

		GameObject objectives = Node(manager, "ObjectivesManager");
		objectives.AddComponent<ObjectivesManager>();
		SetObjective(objectives.AddComponent<ObjectiveUpgrade>(), "OBJ_UPGRADE_SPEED", "SpeedUpgradesPurchased", 1);
		SetObjective(objectives.AddComponent<ObjectiveMost>(), "OBJ_STUN_TOGETHER", "CarsStunnedTogether", 3);
		SetObjective(objectives.AddComponent<ObjectiveNoDamage>(), "OBJ_ROADBLOCKS_NO_DAMAGE", "RoadBlocksDestroyed", 2);
		SetObjective(objectives.AddComponent<ObjectiveTimed>(), "OBJ_STUN_TIMED", "CopCarsStunned", 5).m_fTimeLimit = 60f;
		SetObjective(objectives.AddComponent<ObjectiveRace>(), "OBJ_RIVER_DASH", "RiverDashesCompleted", 1).m_fTimeLimit = 90f;

		// Creates the analytics singleton and starts its session on the Fuse stand-in.
		new GameObject("FuseTest").AddComponent<FuseTest>();

		new GameObject("LevelLoader").AddComponent<LevelLoader>().m_levelsToLoad = new[] { new LevelLoader.LevelToLoad { m_sLevelName = "FrontEnd", m_bAdditiveLoad = false } };
	}

	static PopupDef Popup(GameObject parent, string sID, bool bRepeats, string sButtonB)
	{
		PopupDef def = Add<PopupDef>(parent, sID);
		def.m_sPopupID = sID;
		def.m_sTitle = sID + "_TITLE";
		def.m_sBody = sID + "_BODY";
		def.m_sButtonA = "OK";
		def.m_sButtonB = sButtonB;
		def.m_bMessageRepeats = bRepeats;
		return def;
	}

	static T SetObjective<T>(T objective, string sID, string sCounter, int nTarget) where T : Objective
	{
		objective.m_sUniqueID = sID;
		objective.m_sDescription = sID;
		objective.m_sSimpleCounterString = sCounter;
		objective.m_nTargetValue = nTarget;
		return objective;
	}
}
