// The shop, part of the front end scene: a UI root of its own, closed until the game opens it, with
// its main menu, the smash bucks and bandit chips screens (grids that the game fills with the entry
// prefabs it loads by name) and the special offers screen (the store incentives and the ad blocker).
// The store's product list is the app store's catalogue, held by the store stand-in; the icons are
// blank textures.
using UnityEngine;

public static partial class Scenes
{
	static void BuildShop()
	{
		ZalnoviaStore store = ZalnoviaStore.Get;
		StoreProduct(store, "smashbucks_small", "SmashBucks", 5000, "$0.99");
		StoreProduct(store, "smashbucks_large", "SmashBucks", 50000, "$4.99");
		StoreProduct(store, "banditchips_small", "BanditChips", 50, "$0.99");
		StoreProduct(store, "banditchips_large", "BanditChips", 500, "$4.99");
		StoreProduct(store, "starter_bundle_1", "starter_bundle_1", 1, "$1.99");
		StoreProduct(store, "ad_blocker", "ad_blocker", 1, "$2.99");
		foreach (string sIcon in new[] { "ShopSmashBucksSmall", "ShopSmashBucksLarge", "ShopBanditChipsSmall", "ShopBanditChipsLarge", "ShopStarterBundle", "ShopAdBlocker", "ShopVideo", "ShopOfferWall", "ShopFacebookLike" })
		{
			UnityPlayer.RegisterResource(sIcon, () => new Texture2D(1, 1));
		}
		UnityPlayer.RegisterResource("StoreProductEntry", () => ProductEntry("StoreProductEntry", false, false));
		UnityPlayer.RegisterResource("StoreProductEntrySpecialOffer", () => ProductEntry("StoreProductEntrySpecialOffer", true, false));
		UnityPlayer.RegisterResource("StoreProductEntrySpecialOfferTimed", () => ProductEntry("StoreProductEntrySpecialOfferTimed", true, true));

		GameObject root = new GameObject("Shop");
		root.AddComponent<UIZalnoviaRoot>();
		UIShopFrontEnd shop = root.AddComponent<UIShopFrontEnd>();
		shop.m_oShopMainMenu = Node(root, "ShopMainMenu");
		Label(shop.m_oShopMainMenu, "ShopTitle", "Shop");
		shop.m_oSmashBucksButton = Button(shop.m_oShopMainMenu, "SmashBucksButton", "Smash Bucks");
		shop.m_oBanditChipsButton = Button(shop.m_oShopMainMenu, "BanditChipsButton", "Bandit Chips");
		shop.m_oSpecialOffersButton = Button(shop.m_oShopMainMenu, "SpecialOffersButton", "Special offers");
		shop.m_oPromoButton = Button(shop.m_oShopMainMenu, "PromoButton", "Get the A-Team van!");
		shop.m_smashBucksScreen = ShopGrid(root, "SmashBucks", GameManager.ECurrency.k_eSmashBucks);
		shop.m_banditChipsScreen = ShopGrid(root, "BanditChips", GameManager.ECurrency.k_eBanditChips);

		shop.m_oSpecialOffersScreen = Node(root, "SpecialOffersScreen");
		GameObject offers = Add<UIGrid>(Add<UIPanel>(shop.m_oSpecialOffersScreen, "SpecialOffersPanel").gameObject, "SpecialOffersGrid").gameObject;
		Incentive<UIStoreIncentivisedVideo>(offers, "Video", "", "Free", "ShopVideo").m_zoneIndex = 0;
		Incentive<UIStoreOfferWall>(offers, "OfferWall", "Free bandit chips", "Free", "ShopOfferWall");
		Incentive<UIStoreFacebookLike>(offers, "FacebookLike", "", "Like us", "ShopFacebookLike");
		Incentive<UIStoreRemoveAds>(offers, "RemoveAds_ad_blocker", "No more ads", "", "ShopAdBlocker").m_productID = "ad_blocker";
		shop.m_oSpecialOffersScreen.SetActive(false);

		shop.m_backButton = Button(root, "BackButton", "Back");
		GameManager.Get.m_shopFrontEnd = shop;
		root.SetActive(false);
	}

	static void StoreProduct(ZalnoviaStore store, string sID, string sGameItem, int nQuantity, string sPrice)
	{
		store.products[sID] = new ZalnoviaStore.Product { m_sProductIdentifier = sID, m_sGameItem = sGameItem, m_nQuantity = nQuantity, m_sPrice = sPrice };
	}

	// A currency screen: its waiting label and, under a scrolling panel, the grid of entries.
	static UIShopFrontEndGrid ShopGrid(GameObject root, string sName, GameManager.ECurrency eCurrency)
	{
		UIShopFrontEndGrid screen = Add<UIShopFrontEndGrid>(root, sName + "Screen");
		screen.m_currencyToDisplay = eCurrency;
		screen.m_storeProductEntryPrefabName = "StoreProductEntry";
		screen.m_storeProductEntrySpecialOfferPrefabName = "StoreProductEntrySpecialOffer";
		screen.m_storeProductEntrySpecialOfferTimedPrefabName = "StoreProductEntrySpecialOfferTimed";
		screen.m_waitingForEntriesLabel = Label(screen.gameObject, sName + "Waiting", "Waiting for the store...");
		GameObject panel = Add<UIPanel>(screen.gameObject, sName + "Panel").gameObject;
		panel.AddComponent<UIScrollPositionFudge>();
		screen.m_oStoreProductsGrid = Add<UIGrid>(panel, sName + "Grid");
		screen.m_oStoreProductsGrid.sorted = true;
		screen.gameObject.SetActive(false);
		return screen;
	}

	// An entry prefab: quantity, price and icon; a special offer's adds its text, and a timed
	// one the old quantity, the countdown and the offer's badge.
	static GameObject ProductEntry(string sName, bool bSpecialOffer, bool bTimed)
	{
		GameObject go = new GameObject(sName);
		UIStoreProductEntry entry = go.AddComponent<UIStoreProductEntry>();
		entry.m_quantityLabel = Label(go, "ProductQuantity", "");
		entry.m_priceLabel = Label(go, "ProductPrice", "");
		entry.m_iconTexture = Add<UITexture>(go, "ProductIcon");
		if (bSpecialOffer)
		{
			entry.m_specialOfferLabel = Label(go, "ProductOffer", "");
		}
		if (bTimed)
		{
			entry.m_oldQuantityLabel = Label(go, "ProductOldQuantity", "");
			entry.m_timerLabel = Label(go, "ProductTimer", "");
			entry.m_specialOfferExtraStuff = Sprite(go, "ProductOfferBadge", "ShopOfferBadge").gameObject;
		}
		return go;
	}

	// A store incentive on the special offers screen; its code sets the texts it has.
	static T Incentive<T>(GameObject grid, string sName, string sQuantity, string sPrice, string sIcon) where T : UIStoreIncentiveBase
	{
		T incentive = Add<T>(grid, sName);
		incentive.m_quantityLabel = Label(incentive.gameObject, sName + "Quantity", sQuantity);
		incentive.m_priceLabel = Label(incentive.gameObject, sName + "Price", sPrice);
		incentive.m_iconTexture = Add<UITexture>(incentive.gameObject, sName + "Icon");
		incentive.m_iconName = sIcon;
		return incentive;
	}
}
