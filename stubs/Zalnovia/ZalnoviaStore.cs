// Stand-in for the Zalnovia store service (app-store billing and virtual currency). The products are
// the ones held in `products` (none by default); balances are held in memory. No billing here: every
// purchase answers unpaid through PurchaseFailed; PurchaseSucceeded is never raised here.
using System.Collections.Generic;
using UnityEngine;

public class ZalnoviaStore : MonoBehaviour
{
	public class Product
	{
		public string m_sProductIdentifier;
		public string m_sGameItem;
		public int m_nQuantity = 1;
		public string m_sPrice;
	}

	public delegate void CurrencyBalanceChangedHandler(string sCurrency, int nAmount, int nChange);
	public delegate void PurchaseSucceededHandler(Product product);
	public delegate void PurchaseFailedHandler(string sProductIdentifier, string sError);

	public event CurrencyBalanceChangedHandler CurrencyBalanceChanged;
	public event PurchaseSucceededHandler PurchaseSucceeded;
	public event PurchaseFailedHandler PurchaseFailed;

	public readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

	readonly Dictionary<string, int> m_balances = new Dictionary<string, int>();

	public static ZalnoviaStore Get { get { return ZalnoviaService.Find<ZalnoviaStore>(); } }

	// The stand-in has its product list as soon as it exists.
	public bool IsStoreSetup { get { return true; } }

	public Dictionary<string, Product> GetProductList()
	{
		return products;
	}

	public Product GetProduct(string sProductIdentifier)
	{
		Product product;
		return (sProductIdentifier != null && products.TryGetValue(sProductIdentifier, out product)) ? product : null;
	}

	public int GetProductQuantity(string sProductIdentifier, int nDefault)
	{
		Product product = GetProduct(sProductIdentifier);
		return (product != null) ? product.m_nQuantity : nDefault;
	}

	// Asks for payment of the product: always unpaid, through PurchaseFailed.
	public void PurchaseProduct(string sProductIdentifier)
	{
		Product product = GetProduct(sProductIdentifier);
		string sError = (product == null) ? "unknown product" : "not paid: no billing here";
		Debug.Log("Store: purchase of " + sProductIdentifier + " failed, " + sError);
		if (PurchaseFailed != null)
		{
			PurchaseFailed(sProductIdentifier, sError);
		}
	}

	public int GetBalance(string sCurrency)
	{
		int nBalance;
		return m_balances.TryGetValue(sCurrency, out nBalance) ? nBalance : 0;
	}

	public void CurrencyAddToBalance(string sCurrency, int nAmount, bool bSave = false)
	{
		ChangeBalance(sCurrency, nAmount);
	}

	public void CurrencySubtractFromBalance(string sCurrency, int nAmount, bool bSave = false)
	{
		ChangeBalance(sCurrency, -nAmount);
	}

	void ChangeBalance(string sCurrency, int nChange)
	{
		int nBalance = GetBalance(sCurrency) + nChange;
		m_balances[sCurrency] = nBalance;
		if (CurrencyBalanceChanged != null)
		{
			CurrencyBalanceChanged(sCurrency, nBalance, nChange);
		}
	}
}
