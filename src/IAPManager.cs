/*
 * Tracks one pending in-app purchase at a time against the ZalnoviaStore singleton, and turns
 * store callbacks into its own succeeded, failed and cancelled events plus a purchase counter kept
 * in the current save. Setup is driven by boot events subscribed in Awake: platform initialisation
 * hooks the store's events, and game initialisation registers the configured products and requests
 * their details. StartPurchase records the product ID in m_purchaseProductId. If the store is not
 * set up yet, the purchase is deferred until OnStoreSetup. The complete, failed and cancelled
 * handlers all clear that ID, and Update uses it with two flags to restore purchases after a flow
 * interrupted by focus loss.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UniRx;

[Serializable]
public sealed class IAPManager : MonoBehaviour
{
    /// <summary>
    /// Raised when a purchase succeeds. Event passes product ID of the purchase.
    /// </summary>
    public event Action<string> PurchaseSucceeded;

    /// <summary>
    /// Raised when a purchase fails. Event passes product ID of the purchase.
    /// </summary>
    public event Action<string> PurchaseFailed;
    
    /// <summary>
    /// Raised when a purchase is cancelled. Event passes product ID of the purchase.
    /// </summary>
    public event Action<string> PurchaseCancelled;

    /// <summary>
    /// Read through Length with no null check by both OnGameInitialized and GetProductsForItem, so
    /// it is expected to be assigned in the inspector.
    /// </summary>
    [SerializeField] ZalnoviaStore.Product[]       m_products;             // A list of all products relevant to this game that should always be registered via AddProduct.

    /// <summary>
    /// A non-empty value means a purchase is in flight, and StartPurchase refuses new ones. The
    /// complete, failed and cancelled handlers reset it to null.
    /// </summary>
    string                                      m_purchaseProductId;    // The product ID of a purchase we are waiting on.
    /// <summary>
    /// Set in OnApplicationFocus when focus is lost and is reset by Update after it restores
    /// purchases.
    /// </summary>
    bool                                        m_purchasePossiblyInterrupted;
    /// <summary>
    /// Set true by OnPurchaseFailed and false by OnPurchaseComplete. A cancel leaves it unchanged,
    /// so it keeps the result of the purchase before.
    /// </summary>
    bool                                        m_lastPurchaseFailed;
    
    public int NumProductsPurchased
    {
        // The getter yields 0 when no save is loaded, but the setter has no such guard and writes
        // straight into the current save.
        get { return (ZalnoviaSaveManager<Save>.Current == null) ? 0 : ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased; }
        set { ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased = value; }
    }

    public bool IsPayingCustomer { get { return (NumProductsPurchased != 0) || Game.Player.HasProfileFlag(Player.ProfileFlags.Spender); } }

    //
    // Setup & Teardown
    //

    void Awake()
    {
        // Debug
        EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized).AddTo(this);

        // Store
        EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized).AddTo(this);
        // AddTo(this) ties each UniRx subscription to this component's lifetime, so the handlers
        // stop when it is destroyed.
        EventRouter.Global.Subscribe(OnGameInitialized, BootCodes.BOOT_GameInitialized).AddTo(this);
    }

    void OnDebugPanelInitialized()
    {
        if(ZalnoviaSingleton<DebugPanel>.Exists)
            DebugPanel.RegisterSection("IAP", 90, RenderDebugUI);
    }

    void OnPlatformInitialized()
    {
        // Initialize the ZalnoviaStore listener.
        ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup           += OnStoreSetup;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseStart        += OnPurchaseStart;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete     += OnPurchaseComplete;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled  += OnPurchaseCancelled;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed    += OnPurchaseFailed;
        ZalnoviaSingleton<ZalnoviaStore>.Get.RestoreFailed        += OnRestoreFailed;

        // These validation events are static on ZalnoviaStore, unlike the instance events above.
        ZalnoviaStore.g_validationSucceededEvent += OnIAPValidationSuccess;
        ZalnoviaStore.g_validationFailedEvent += OnIAPValidationFailed;
    }

    /// <summary>
    /// After registering every product, it asks the store for their details. When the store later
    /// raises StoreSetup, OnStoreSetup resumes any purchase that was deferred.
    /// </summary>
    void OnGameInitialized()
    {
        // Initialize the products.
        for(int i = 0; i < m_products.Length; ++i)
        {
            ZalnoviaSingleton<ZalnoviaStore>.Get.AddProduct(m_products[i]);
        }

        // Request information about all the products that have been registered with us.
        ZalnoviaSingleton<ZalnoviaStore>.Get.RequestProductList();
    }

    void OnDestroy()
    {
        // Debug
        if(ZalnoviaSingleton<DebugPanel>.Exists)
            DebugPanel.UnregisterSection("IAP");
        
        // Platform
        if(ZalnoviaSingleton<ZalnoviaStore>.Exists)
        {
            // This block runs only while the store singleton still exists. Both the instance
            // handlers and the static validation handlers are removed inside it.
            ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup           -= OnStoreSetup;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseStart        -= OnPurchaseStart;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete     -= OnPurchaseComplete;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed    -= OnPurchaseFailed;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled  -= OnPurchaseCancelled;
            ZalnoviaSingleton<ZalnoviaStore>.Get.RestoreFailed        -= OnRestoreFailed;

            ZalnoviaStore.g_validationSucceededEvent -= OnIAPValidationSuccess;
            ZalnoviaStore.g_validationFailedEvent -= OnIAPValidationFailed;
        }
    }

    void RenderDebugUI()
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label("Number Purchases Made: ", GUILayout.Width(200f));

        // Clamped at zero, so pressing minus at 0 gives Max(-1, 0) = 0.
        if(GUILayout.Button("-", GUILayout.Width(40f)))
            NumProductsPurchased = Mathf.Max(NumProductsPurchased - 1, 0);

        GUILayout.Label("  " + NumProductsPurchased.ToString(), GUILayout.Width(40f));

        if(GUILayout.Button("+", GUILayout.Width(40f)))
            ++NumProductsPurchased;

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Attempt to start a purchase on the given product ID.
    /// </summary>
    /// <returns>True if the purchase could be started.</returns>
    public bool StartPurchase(string productId)
    {
        ZalnoviaCore.Log("IAPManager: start purchase " + productId + " (m_purchaseProductId=" + 
            (string.IsNullOrEmpty(m_purchaseProductId) ? "NONE" : m_purchaseProductId));

        // Only one purchase runs at a time. A second call while, say, "gems_small" is pending
        // returns false and leaves the first one in place.
        if(!string.IsNullOrEmpty(m_purchaseProductId))
            return false;
        
        ZalnoviaCore.Log("IAPManager: starting purchase of " + productId);

        // Initiate a purchase.
        m_purchaseProductId = productId;

        // When the store is not set up, this still returns true although nothing has been bought
        // yet. The purchase starts from OnStoreSetup once the product list arrives.
        if(ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup)
            ZalnoviaSingleton<ZalnoviaStore>.Get.StartPurchaseStoreProduct(m_purchaseProductId);
        else
            ZalnoviaSingleton<ZalnoviaStore>.Get.RequestProductList(); // we need to refresh the product list from iTunes etc.

        return true;
    }

    //
    // ZalnoviaStore Event Handlers
    //

    void OnStoreSetup()
    {
        ZalnoviaCore.Log("IAPManager: store has been setup.");
        
        // Resumes a purchase that StartPurchase recorded before the store was ready.
        if(!string.IsNullOrEmpty(m_purchaseProductId))
            ZalnoviaSingleton<ZalnoviaStore>.Get.StartPurchaseStoreProduct(m_purchaseProductId);
    }

    void OnPurchaseStart(string productId)
    {
        ZalnoviaCore.Log("IAPManager: purchase " + productId + " started.");
    }

    void OnPurchaseComplete(string productId, bool isActualSale)
    {
        ZalnoviaCore.Log("IAPManager: purchase " + productId + " completed (isActualSale == " + (!isActualSale ? "FALSE" : "TRUE") + ").");

        // PurchaseSucceeded fires only for an actual sale, but the counter below increments either
        // way. For example, a completion with isActualSale false raises no event yet still adds 1
        // to NumProductsPurchased.
        if (isActualSale && PurchaseSucceeded != null) {
            PurchaseSucceeded(productId);
        }

        var product = ZalnoviaSingleton<ZalnoviaStore>.Get.GetProduct(productId);

        ++NumProductsPurchased;
        m_lastPurchaseFailed = false;

        // No pressure to watch an ad.
        Game.AdsManager.SuppressAdZone(AdsManager.ZoneType.AfterRace, true);

        m_purchaseProductId = null;
    }

    void OnPurchaseFailed() 
    {
        // The store passes no ID here, so the pending ID is reported. It is null when no purchase
        // was recorded.
        ZalnoviaCore.Log("IAPManager: purchase " + m_purchaseProductId + " failed!");

        if (PurchaseFailed != null) {
            PurchaseFailed(m_purchaseProductId);
        }
        m_purchaseProductId = null;
        m_lastPurchaseFailed = true;
    }

    void OnPurchaseCancelled()
    {
        // Like the failure path, this reports the pending ID. It does not touch
        // m_lastPurchaseFailed.
        ZalnoviaCore.Log("IAPManager: purchase " + m_purchaseProductId + " cancelled!");

        if (PurchaseCancelled != null) {
            PurchaseCancelled(m_purchaseProductId);
        }
        m_purchaseProductId = null;
    }

    //
    // UnityEvent Handlers
    //

    void OnApplicationFocus(bool focused)
    {
        ZalnoviaCore.Log("Currency: OnApplicationFocus " + focused);

        if(!focused)
        {
            // Captures whether a purchase was pending at the moment focus was lost. Regaining
            // focus does not change this flag.
            m_purchasePossiblyInterrupted = !string.IsNullOrEmpty(m_purchaseProductId);

            ZalnoviaCore.Log("Currency: purchase interrupted? " + m_purchasePossiblyInterrupted);
        }
    }

    void Update()
    {
        // Restores purchases only when focus was lost mid-purchase, the purchase has since ended,
        // and it ended in failure. For example, if the user leaves the app during checkout and the
        // store then reports failure, the next frame calls RestorePurchases once, because the flag
        // is cleared below.
        if(m_purchasePossiblyInterrupted && string.IsNullOrEmpty(m_purchaseProductId) && m_lastPurchaseFailed)
        {
            ZalnoviaCore.Log("IAPManager: request product list again as purchase flow interrupted");
            
            ZalnoviaSingleton<ZalnoviaStore>.Get.RestorePurchases();

            m_purchasePossiblyInterrupted = false;
        }
    }

    /// <summary>
    /// Get all products for the given identifier.
    /// </summary>
    public List<ZalnoviaStore.Product> GetProductsForItem(string itemName)
    {
        List<ZalnoviaStore.Product> products = new List<ZalnoviaStore.Product>();

        // Matches on an exact m_sGameItem string comparison. It returns an empty list when nothing
        // matches.
        for(int i = 0; i < m_products.Length; ++i)
        {
            if(m_products[i].m_sGameItem == itemName)
                products.Add(m_products[i]);
        }

        return products;
    }
    
    public void RestorePurchases ()
    {
        // Without internet the store is not asked at all, and the same dialog as a store restore
        // failure is shown.
        if (ZalnoviaCore.IsInternetAvailable()) {
            ZalnoviaSingleton<ZalnoviaStore>.Get.RestorePurchases ();
        } else {
            OnRestoreFailed ();
        }

    }

    void OnRestoreFailed ()
    {
        string sTitle = string.Empty;
        string sBody = ZalnoviaCore.Localise ("APP_STORE_UNAVAILABLE_BODY");
        string sOK = ZalnoviaCore.Localise ("BUTTON_OK");
        // Shows an empty title with a single OK button, and the callback ignores the result.
        ZalnoviaCore.ShowSystemDialog (sTitle, sBody, sOK, null, (bool bOK) => 
        {
            
        });
    }

    void OnIAPValidationSuccess(string productID, bool isActualSale, object serverResponse) {
        // A response that is not a Dictionary<string, object> only logs an error and routes no
        // events.
        Dictionary<string, object> response = serverResponse as Dictionary<string, object>;
        if (response != null) {
            // The "user" entry is forwarded as a profile when present. The validate-succeeded
            // event is routed whether or not that entry exists.
            if (response.ContainsKey("user")) {
                EventRouter.Global.RouteEvent(GameEventCode.Network_ReceivedUserProfile, response["user"] as Dictionary<string, object>);
            } else {
                Debug.Log("Products:OnIAPValidationSuccess did not receive a user profile dictionary for purchase " + productID);
            }

            EventRouter.Global.RouteEvent(GameEventCode.Products_StorePurchaseValidateSucceeded, new object[] { productID,  serverResponse});
        } else {
            Debug.LogError("Products:OnIAPValidationSuccess expected to receive a Dictionary<string,object>!");
        }
    }

    void OnIAPValidationFailed(string productID, bool isActualSale, object serverResponse) {
        // Forwards the product ID and the raw server response without inspecting either.
        EventRouter.Global.RouteEvent(GameEventCode.Products_StorePurchaseValidateFailed, new object[] { productID, serverResponse });
    }
}
