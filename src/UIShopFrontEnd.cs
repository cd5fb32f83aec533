/*
 * Runs the shop front end: a main menu plus three sub-screens (two currency grids and a
 * special-offers screen), with one shown at a time. Opening the shop activates this object, then
 * hides every other active UI root in the scene. Closing brings those roots back before this
 * object turns itself off. The back button, whether on screen or from the device, steps from a
 * sub-screen to the main menu, and from the main menu it closes the shop. Bought bundles are
 * dropped from the grids by deactivating the child whose name ends with the product's identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Bandits UI/Shop (Front End)")]
public class UIShopFrontEnd : MonoBehaviour
{
    private const string k_sShopSheet = "Shop";
    private const string k_sPurchaseConfirmationDialogPopupID = "PURCHASE_CONFIRMATION_DIALOG";
    private const string k_sStarterBundleName = "starter_bundle_1";
    private const string k_sAdBlockerName = "ad_blocker";
    public GameObject m_oShopMainMenu;
    public UIShopFrontEndGrid m_smashBucksScreen;
    public UIShopFrontEndGrid m_banditChipsScreen;
    public GameObject m_oSpecialOffersScreen;
    public GameObject m_oPromoButton;
    public GameObject m_oSmashBucksButton;
    public GameObject m_oBanditChipsButton;
    public GameObject m_oSpecialOffersButton;
    public GameObject m_backButton;

    /// <summary>
    /// The root that contains this shop, found in Awake and never hidden by EnableShopRoot.
    /// </summary>
    UIZalnoviaRoot m_rootToKeepOn;
    /// <summary>
    /// Roots hidden while the shop is open. EnableShopRoot fills this list and DisableShopRoot
    /// restores every root in it and then clears it.
    /// </summary>
    List<UIZalnoviaRoot> m_disabledRoots = new List<UIZalnoviaRoot>();

    void Awake()
    {
        m_rootToKeepOn = NGUITools.FindInParents<UIZalnoviaRoot>(gameObject);
    }

    void Start()
    {
        // Each button is optional, so an unassigned one is simply not wired.
        if (m_backButton)
        {
            UIEventListener.Get(m_backButton).onClick += OnBackButton;
        }

        if (m_oPromoButton)
        {
            UIEventListener.Get(m_oPromoButton).onClick += OnPromoButton;
        }

        // All three category buttons share one handler, which tells them apart by comparing the
        // clicked object with these fields.
        if (m_oSmashBucksButton)
        {
            UIEventListener.Get(m_oSmashBucksButton).onClick += OnMainMenuButton;
        }
        if (m_oBanditChipsButton)
        {
            UIEventListener.Get(m_oBanditChipsButton).onClick += OnMainMenuButton;
        }
        if (m_oSpecialOffersButton)
        {
            UIEventListener.Get(m_oSpecialOffersButton).onClick += OnMainMenuButton;
        }
    }

    /// <summary>
    /// Each public Show method activates the shop root, shows exactly one screen and hides the
    /// others, then logs a StoreVisit event and the screen name.
    /// </summary>
    public void ShowShopScreen()
    {
        SetShopRootActive(true);
        NGUITools.SetActive(m_oShopMainMenu, true);
        NGUITools.SetActive(m_smashBucksScreen.gameObject, false);
        NGUITools.SetActive(m_banditChipsScreen.gameObject, false);
        NGUITools.SetActive(m_oSpecialOffersScreen, false);

        ZalnoviaAnalytics.Log("StoreVisit");
        ZalnoviaAnalytics.Get.LogScreen("Shop-Home");
    }

    public void ShowSmashBucksScreen()
    {
        SetShopRootActive(true);
        NGUITools.SetActive(m_oShopMainMenu, false);
        NGUITools.SetActive(m_banditChipsScreen.gameObject, false);
        NGUITools.SetActive(m_oSpecialOffersScreen, false);
        // ShowShopSubcreen activates the grid itself and fills it once the store is set up.
        m_smashBucksScreen.ShowShopSubcreen();

        ZalnoviaAnalytics.Log("StoreVisit");
        ZalnoviaAnalytics.Get.LogScreen("Shop-SB");
    }

    public void ShowBanditChipsScreen()
    {
        SetShopRootActive(true);
        NGUITools.SetActive(m_oShopMainMenu, false);
        NGUITools.SetActive(m_smashBucksScreen.gameObject, false);
        NGUITools.SetActive(m_oSpecialOffersScreen, false);
        m_banditChipsScreen.ShowShopSubcreen();

        ZalnoviaAnalytics.Log("StoreVisit");
        ZalnoviaAnalytics.Get.LogScreen("Shop-BC");
    }

    /// <summary>
    /// Starts hiding the shop and restoring the other roots, then logs an event with the pressed
    /// button's label and the player's rank, app-start count and total runs (0 if that stat was
    /// never recorded).
    /// </summary>
    void CloseShop(string sButtonPressed)
    {
        SetShopRootActive(false);

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("ButtonPressed", sButtonPressed);

        dict.Add("Level", ZalnoviaSingleton<GameManager>.Get.PlayerRank.ToString());
        dict.Add("SessionCount", ZalnoviaSingleton<GameManager>.Get.NumAppStarts.ToString());
        dict.Add("RunCount", ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalRuns", 0).ToString());

        ZalnoviaAnalytics.Log("MessageShown." + k_sPurchaseConfirmationDialogPopupID, dict);
        if (ZalnoviaSingleton<GameManager>.Exists) ZalnoviaSingleton<GameManager>.Get.LogActiveScreen();
    }

    /// <summary>
    /// Checks the screens in order. On the main menu it closes the shop; on a sub-screen it returns
    /// to the main menu. If none of them is active, it does nothing.
    /// </summary>
    void OnBackButton(GameObject buttonObject)
    {
        if (m_oShopMainMenu.activeInHierarchy)
        {
            CloseShop("BACK");
        }
        else if (m_smashBucksScreen.gameObject.activeInHierarchy)
        {
            NGUITools.SetActive(m_smashBucksScreen.gameObject, false);
            NGUITools.SetActive(m_oShopMainMenu, true);

            ZalnoviaAnalytics.Get.LogScreen("Shop-Home");
        }
        else if (m_banditChipsScreen.gameObject.activeInHierarchy)
        {
            NGUITools.SetActive(m_banditChipsScreen.gameObject, false);
            NGUITools.SetActive(m_oShopMainMenu, true);

            ZalnoviaAnalytics.Get.LogScreen("Shop-Home");
        }
        else if (m_oSpecialOffersScreen.activeInHierarchy)
        {
            NGUITools.SetActive(m_oSpecialOffersScreen, false);
            NGUITools.SetActive(m_oShopMainMenu, true);

            ZalnoviaAnalytics.Get.LogScreen("Shop-Home");
        }
    }

    void OnPromoButton(GameObject buttonObject)
    {
        CloseShop("PROMO");

        // The shop is closed first, so the vehicle screen opens with the other roots already being
        // restored.
        ZalnoviaSingleton<GameManager>.Get.JumpFrontEndToVehicle("A_TEAM_VAN");
    }
    
    void OnMainMenuButton(GameObject buttonObject)
    {
        // A sender that matches none of the three buttons leaves the main menu hidden and no
        // sub-screen shown.
        NGUITools.SetActive(m_oShopMainMenu, false);
        if (buttonObject == m_oSmashBucksButton)
        {
            m_smashBucksScreen.ShowShopSubcreen();

            ZalnoviaAnalytics.Get.LogScreen("Shop-SB");
        }
        else if (buttonObject == m_oBanditChipsButton)
        {
            m_banditChipsScreen.ShowShopSubcreen();

            ZalnoviaAnalytics.Get.LogScreen("Shop-BC");
        }
        else if (buttonObject == m_oSpecialOffersButton)
        {
            NGUITools.SetActive(m_oSpecialOffersScreen, true);

            ZalnoviaAnalytics.Get.LogScreen("Shop-Offers");
        }
    }

    /// <summary>
    /// Records the roots to hide straight away, but deactivates them only at the end of the current
    /// frame. The list is appended to here and cleared only by DisableShopRoot.
    /// </summary>
    IEnumerator EnableShopRoot()
    {
        UIZalnoviaRoot[] roots = FindObjectsOfType(typeof(UIZalnoviaRoot)) as UIZalnoviaRoot[];
        foreach (UIZalnoviaRoot root in roots)
        {
            if (   root.enabled
                && root.gameObject.activeInHierarchy
                && !root.m_overrideDisable
                && root != m_rootToKeepOn)
            {
                m_disabledRoots.Add(root);
            }
        }
        yield return new WaitForEndOfFrame();


        foreach (UIZalnoviaRoot root in m_disabledRoots)
        {
            NGUITools.SetActive(root.gameObject, false);
        }
    }

    /// <summary>
    /// Reactivates the hidden roots at once and deactivates this object only at the end of the
    /// frame. That must be the last step, because deactivating the object stops the coroutine.
    /// </summary>
    IEnumerator DisableShopRoot()
    {
        foreach (UIZalnoviaRoot root in m_disabledRoots)
        {
            NGUITools.SetActive(root.gameObject, true);
        }
        m_disabledRoots.Clear();

        yield return new WaitForEndOfFrame();
        NGUITools.SetActive(gameObject, false);
    }

    void SetShopRootActive(bool bActive)
    {
        if (bActive)
        {
            // The object must be active before StartCoroutine, since Unity does not start
            // coroutines on an inactive object.
            NGUITools.SetActive(gameObject, true);
            StartCoroutine(EnableShopRoot());
        }
        else
        {
            StartCoroutine(DisableShopRoot());
        }
    }
    
    public void RemoveStarterBundleFromShop()
    {
        // The starter bundle can be listed on either currency grid, so it is removed from both.
        RemoveObjectWithNamedEnding(m_smashBucksScreen.gameObject, k_sStarterBundleName);
        RemoveObjectWithNamedEnding(m_banditChipsScreen.gameObject, k_sStarterBundleName);
    }

    public void RemoveAdBlockerFromShop()
    {
        RemoveObjectWithNamedEnding(m_oSpecialOffersScreen, k_sAdBlockerName);
    }

    /// <summary>
    /// Uses the first UIGrid under the screen. A null screen or a screen with no grid leaves
    /// everything unchanged.
    /// </summary>
    public void RemoveObjectWithNamedEnding(GameObject screenRoot, string sStringEnd)
    {
        if (screenRoot != null)
        {
            UIGrid grid = screenRoot.GetComponentInChildren<UIGrid>();
            if (grid != null)
            {
                RemoveObjectWithNamedEndingFromGrid(grid, sStringEnd);
            }

        }
    }

    /// <summary>
    /// Removes only the first active child whose name ends with the suffix. Inactive children are
    /// skipped, so calling this again reaches the next match, if there is one.
    /// </summary>
    public void RemoveObjectWithNamedEndingFromGrid(UIGrid grid, string sStringEnd)
    {
        int iNumChildren = grid.transform.childCount;
        for (int iChild = 0; iChild < iNumChildren; ++iChild)
        {
            Transform child = grid.transform.GetChild(iChild);
            if (child && child.gameObject.activeSelf && child.name.EndsWith(sStringEnd))
            {
                RemoveObjectFromGrid(grid, child.gameObject);
                break;
            }
        }

    }

    public void RemoveObjectFromGrid(UIGrid grid, GameObject objToRemove)
    {
        // The entry is deactivated rather than destroyed, and the grid is repositioned so the
        // remaining entries close the gap.
        NGUITools.SetActive(objToRemove, false);
        grid.Reposition();

        // force refresh of panel
        UIPanel panel = NGUITools.FindInParents<UIPanel>(grid.gameObject);
        GameObject oPanelGameObject = panel.gameObject;
        // Turning the panel off and on forces it to rebuild after the grid changes.
        oPanelGameObject.SetActive(false);
        oPanelGameObject.SetActive(true);
    }


	void Update ()
    {
        // The device back button is polled every frame. null is passed because OnBackButton never
        // reads its sender.
        if (ZalnoviaSingleton<GameManager>.Get.IsBackButtonPressed(true))
        {
            OnBackButton(null);
        }
	}
}
