// Stand-in for ZalnoviaStore (the maker's SDK: billing through the app store): it lists the products that the game registers, answers every purchase unpaid (failed) on the next frame and every restore as failed; only a test's CompletePurchase completes a purchase, which is then validated with the game's server; the game tells it each balance change, which it hands to its CurrencyBalanceChanged listeners.
using System;
using System.Collections.Generic;

/// <summary>
/// The app store, as seen by a device whose purchases are never paid. Answers come on the frame after
/// the request, as a store's would. A test completes a purchase with <see cref="CompletePurchase"/>.
/// </summary>
public class ZalnoviaStore : ZalnoviaService<ZalnoviaStore>
{
	/// <summary>
	/// A product of the store, as the game configures it.
	/// </summary>
	[Serializable]
	public class Product
	{
		public string m_sProductIdentifier;
		public string m_sGameItem;
		public int m_nQuantity;
		public string m_sFormattedPrice;
	}

	/// <summary>
	/// The game's server end point that validates a completed purchase.
	/// </summary>
	public const string k_validateEndPoint = "api/store/validate";

	/// <summary>
	/// The server validated a purchase: product id, whether it was a sale, the server's response.
	/// </summary>
	public static event Action<string, bool, object> g_validationSucceededEvent;

	/// <summary>
	/// The server refused a purchase: product id, whether it was a sale, the server's message.
	/// </summary>
	public static event Action<string, bool, object> g_validationFailedEvent;

	public event Action StoreSetup;
	public event Action<string> PurchaseStart;
	public event Action<string, bool> PurchaseComplete;
	public event Action PurchaseIsCancelled;
	public event Action PurchaseHasFailed;
	public event Action RestoreFailed;
	public event Action<string, int, int> CurrencyBalanceChanged;

	private readonly Dictionary<string, Product> m_products = new Dictionary<string, Product>();
	private bool m_productListRequested;
	private string m_purchaseProductId;
	private bool m_restoreRequested;

	public bool IsStoreSetup { get; private set; }

	/// <summary>
	/// Completes the purchase of the product as the store would once it is paid: PurchaseComplete is
	/// raised at once as a sale, then the purchase is validated with the game's server. A test's call
	/// is the only way a purchase is paid.
	/// </summary>
	public static void CompletePurchase(string productId)
	{
		Get.Complete(productId);
	}

	public void AddProduct(Product product)
	{
		m_products[product.m_sProductIdentifier] = product;
	}

	public Product GetProduct(string productId)
	{
		Product product;
		m_products.TryGetValue(productId, out product);
		return product;
	}

	public void RequestProductList()
	{
		m_productListRequested = true;
	}

	public void StartPurchaseStoreProduct(string productId)
	{
		m_purchaseProductId = productId;
		if (PurchaseStart != null)
		{
			PurchaseStart(productId);
		}
	}

	public void RestorePurchases()
	{
		m_restoreRequested = true;
	}

	/// <summary>
	/// The game tells the store that the balance of a currency changed: the name, the new balance and
	/// the change go to the listeners of CurrencyBalanceChanged.
	/// </summary>
	public void ChangeCurrencyBalance(string currencyName, int balance, int change)
	{
		if (CurrencyBalanceChanged != null)
		{
			CurrencyBalanceChanged(currencyName, balance, change);
		}
	}

	private void Update()
	{
		if (m_productListRequested)
		{
			m_productListRequested = false;
			IsStoreSetup = true;
			if (StoreSetup != null)
			{
				StoreSetup();
			}
		}

		if (m_purchaseProductId != null)
		{
			// Not paid.
			m_purchaseProductId = null;
			if (PurchaseHasFailed != null)
			{
				PurchaseHasFailed();
			}
		}

		if (m_restoreRequested)
		{
			m_restoreRequested = false;
			if (RestoreFailed != null)
			{
				RestoreFailed();
			}
		}
	}

	private void Complete(string productId)
	{
		if (m_purchaseProductId == productId)
		{
			m_purchaseProductId = null;
		}
		if (PurchaseComplete != null)
		{
			PurchaseComplete(productId, true);
		}

		Dictionary<string, object> payload = new Dictionary<string, object> { { "productId", productId } };
		ZalnoviaBackend.Get.Execute(k_validateEndPoint, payload,
			(IDictionary<string, object> response) =>
			{
				if (g_validationSucceededEvent != null)
				{
					g_validationSucceededEvent(productId, true, response);
				}
			},
			(int statusCode, string message) =>
			{
				if (g_validationFailedEvent != null)
				{
					g_validationFailedEvent(productId, true, message);
				}
			}, 0);
	}
}
