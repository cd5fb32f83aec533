/*
 * Fills one shop grid with the store's products for a single currency, once the store reports that
 * it is set up. Update keeps retrying until the grid has been filled, and a flag makes sure that
 * happens only once. SetProductsDisplay first counts the entries to show, then creates one child
 * per product from a prefab chosen by the product's offer data, and ArrangeStoreItems lays them
 * out. While the object is enabled, a coroutine refreshes every entry's countdown once per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Bandits UI/Shop (Front End) Grid")]
public class UIShopFrontEndGrid : MonoBehaviour
{
    private const string k_sShopSheet = "Shop";
    public GameManager.ECurrency m_currencyToDisplay;
    public UIGrid m_oStoreProductsGrid;
    public string m_storeProductEntryPrefabName;
    public string m_storeProductEntrySpecialOfferPrefabName;
    public string m_storeProductEntrySpecialOfferTimedPrefabName;
    public UILabel m_waitingForEntriesLabel;

    /// <summary>
    /// Created entries, sized by the counting pass in SetProductsDisplay. Both the countdown
    /// coroutine and ShowShopSubcreen read this array.
    /// </summary>
    GameObject[] m_storeProductEntries = null;
    /// <summary>
    /// Set once the grid has been filled and never reset, so products are added only once for the
    /// lifetime of this component.
    /// </summary>
    bool m_bShopScreenHasBeenPopulated;

    void Awake()
    {
    }

    void Start()
    {
    }

    void OnEnable()
    {
        // Deactivating the object stops its coroutines, so each enable starts a fresh countdown
        // loop.
        StartCoroutine(RefreshCountdownsCoroutine());
    }

    void Update()
    {
        TryToSetupDisplay();
    }

    void TryToSetupDisplay()
    {
        // once the store is initialized - process the products and dynamically fill out the grid
        if (!m_bShopScreenHasBeenPopulated && ZalnoviaStore.Get.IsStoreSetup && gameObject.activeInHierarchy)
        {
            // Expired special offers are refreshed before the product list is read.
            ZalnoviaSingleton<GameManager>.Get.RefreshExpiredSpecialOffers();
            SetProductsDisplay(ZalnoviaStore.Get.GetProductList());
            m_bShopScreenHasBeenPopulated = true;
        }
    }

    IEnumerator RefreshCountdownsCoroutine()
    {
        while (true)
        {
            if (m_storeProductEntries != null)
            {
                foreach (GameObject entryObject in m_storeProductEntries)
                {
                    if (entryObject != null)
                    {
                        UIStoreProductEntry entry = entryObject.GetComponent<UIStoreProductEntry>();
                        if (entry != null)
                        {
                            entry.RefreshCountdown();
                        }
                    }
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// The first pass starts from the full product count and subtracts each product this grid will
    /// not show. An unbought starter bundle is kept on every grid. Example: 3 SmashBucks packs, 2
    /// BanditChips packs and an unbought starter bundle, all displayable, give 6 - 2 = 4 entries on
    /// the SmashBucks grid.
    /// </summary>
    public void SetProductsDisplay(Dictionary<string, ZalnoviaStore.Product> products)
    {
        int count = products.Count;
        // The starter bundle counts as bought only when the stored flag is exactly 1.
        bool bStarterBundleBought = (ZalnoviaPlayerPrefs.GetInt("StarterBundlePurchased", 0) == 1);
        foreach (KeyValuePair<string, ZalnoviaStore.Product> kv in products)
        {
            ZalnoviaStore.Product product = kv.Value;
            GameManager.ExtraProductData extraProductData = ZalnoviaSingleton<GameManager>.Get.GetExtraProductData(kv.Key);

            // If product is for the wrong currency - skip
            if ((m_currencyToDisplay == GameManager.ECurrency.k_eSmashBucks && product.m_sGameItem != "SmashBucks") ||
                (m_currencyToDisplay == GameManager.ECurrency.k_eBanditChips && product.m_sGameItem != "BanditChips") ||
                extraProductData == null || extraProductData.m_displayInShop == false)
            {
                if (product.m_sGameItem != "starter_bundle_1" || bStarterBundleBought ||
                    extraProductData == null || extraProductData.m_displayInShop == false)
                {
                    count--; 
                }
                continue;
            }
        }

        GameObject originalEntry = Resources.Load(m_storeProductEntryPrefabName, typeof(GameObject)) as GameObject;
        GameObject originalSpecialOfferEntry = Resources.Load(m_storeProductEntrySpecialOfferPrefabName, typeof(GameObject)) as GameObject;
        GameObject originalSpecialOfferTimedEntry = Resources.Load(m_storeProductEntrySpecialOfferTimedPrefabName, typeof(GameObject)) as GameObject;
        m_storeProductEntries = new GameObject[count];
        int iStoreEntry = 0;
        foreach (KeyValuePair<string, ZalnoviaStore.Product> kv in products)
        {
            GameManager.ExtraProductData extraProductData = ZalnoviaSingleton<GameManager>.Get.GetExtraProductData(kv.Key);

            if (extraProductData == null || extraProductData.m_displayInShop == false)
            {
                continue;
            }

            ZalnoviaStore.Product product = kv.Value;
            if (   (m_currencyToDisplay == GameManager.ECurrency.k_eSmashBucks && product.m_sGameItem == "SmashBucks")
                || (m_currencyToDisplay == GameManager.ECurrency.k_eBanditChips && product.m_sGameItem == "BanditChips")
                || (product.m_sGameItem == "starter_bundle_1" && !bStarterBundleBought ) )
            {
                // Prefab choice: the timed-offer prefab is used inside a special-offer or
                // tier-boost period, or for any non-zero special quantity. The special-offer
                // prefab is used for a special-offer string only. Otherwise the plain entry prefab
                // is used.
                GameObject goEntryToUse = originalEntry;

                if ((!string.IsNullOrEmpty(extraProductData.m_specialOfferTimePeriod) &&
                    ZalnoviaSingleton<TimedContentManager>.Get.IsWithinTimePeriod(extraProductData.m_specialOfferTimePeriod)) ||
                    (!string.IsNullOrEmpty(extraProductData.m_tierBoostOfferTimePeriod) &&
                    ZalnoviaSingleton<TimedContentManager>.Get.IsWithinTimePeriod(extraProductData.m_tierBoostOfferTimePeriod)))
                {
                    goEntryToUse = originalSpecialOfferTimedEntry;
                }
                else if (extraProductData.m_specialOfferQuantity != 0)
                {
                    Debug.LogWarning("No prefab for a non-timed special quantity offer. Using the timed prefab as a compromise...");
                    goEntryToUse = originalSpecialOfferTimedEntry;
                }
                else if (!string.IsNullOrEmpty(extraProductData.m_specialOfferString))
                {
                    goEntryToUse = originalSpecialOfferEntry;
                }

                m_storeProductEntries[iStoreEntry] = NGUITools.AddChild(m_oStoreProductsGrid.gameObject, goEntryToUse);
                if (m_storeProductEntries[iStoreEntry] != null)
                {
                    // Each name starts with the grid priority and ends with the product
                    // identifier. The front end removes bought bundles by matching the end of this
                    // name.
                    m_storeProductEntries[iStoreEntry].name = extraProductData.m_gridPriority.ToString() + product.m_sProductIdentifier;

                    Vector3 pos = m_storeProductEntries[iStoreEntry].transform.localPosition;
                    // Only z is changed (to -1). The x and y that AddChild gave the entry are
                    // kept, since the grid repositions it later.
                    pos.z = -1.0f;
                    m_storeProductEntries[iStoreEntry].transform.localPosition = pos;
                    m_storeProductEntries[iStoreEntry].GetComponent<UIStoreProductEntry>().SetDisplay(kv.Key);
                }

                // The slot index moves on even when AddChild returns null, leaving that slot
                // empty.
                ++iStoreEntry;
            }
        }

        ArrangeStoreItems();
    }

    /// <summary>
    /// Does nothing while the screen is inactive or has no entries. Otherwise it patches atlas and
    /// font references on each entry, repositions the grid, resets scroll offsets and hides the
    /// waiting label.
    /// </summary>
    void ArrangeStoreItems()
    {
        if (gameObject.activeInHierarchy &&
            m_storeProductEntries != null &&
            m_storeProductEntries.Length > 0)
        {
            m_oStoreProductsGrid.gameObject.SetActive(true);

            UIZalnoviaRoot root = NGUITools.FindInParents<UIZalnoviaRoot>(gameObject);
            if (root)
            {
                for (int iEntry = 0; iEntry < m_storeProductEntries.Length; ++iEntry)
                {
                    if (m_storeProductEntries[iEntry] != null)
                    {
                        root.PatchUpAtlasAndFontReferences(m_storeProductEntries[iEntry]);
                    }
                }

                m_oStoreProductsGrid.Reposition();
                root.FinishedPatchingRefs();
            }

            UIScrollPositionFudge [] fudges = GetComponentsInChildren<UIScrollPositionFudge>();
            if (fudges != null)
            {
                foreach (UIScrollPositionFudge fudge in fudges)
                {
                    fudge.ResetFudge();
                }
            }

            NGUITools.SetActive(m_waitingForEntriesLabel.gameObject, false);
        }
    }

    /// <summary>
    /// Activates the screen and tries to fill it. If the grid was already filled, it refreshes
    /// expired offers and every entry's display instead. The waiting label shows exactly when there
    /// are no entries, and the grid shows exactly when there are.
    /// </summary>
    public void ShowShopSubcreen()
    {
        NGUITools.SetActive(gameObject, true);

        TryToSetupDisplay();

        if (m_bShopScreenHasBeenPopulated)
        {
            ZalnoviaSingleton<GameManager>.Get.RefreshExpiredSpecialOffers();

            if (m_storeProductEntries != null)
            {
                for (int i = 0; i < m_storeProductEntries.Length; ++i)
                {
                    if (m_storeProductEntries[i] != null)
                    {
                        m_storeProductEntries[i].GetComponent<UIStoreProductEntry>().RefreshDisplay();
                    }
                }
            }
        }

        bool bEntryWidgetsExist = (m_storeProductEntries != null && m_storeProductEntries.Length > 0);
        NGUITools.SetActive(m_waitingForEntriesLabel.gameObject, !bEntryWidgetsExist);
        m_oStoreProductsGrid.gameObject.SetActive(bEntryWidgetsExist);
    }
}
