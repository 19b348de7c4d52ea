/*
 * Sets up the Soomla store with a single lifetime product that removes ads, and turns store events
 * into ad, action bar and popup changes. Start subscribes the handlers and then initializes the
 * store with StoreAssets. Once the store is ready, owning the upgrade decides whether ads are
 * disabled or initialized and whether the cart shows. IsBusy is raised while a purchase or restore
 * runs and lowered by the matching finish, cancel or error handler, together with the popup
 * background. mIsRestoringManually marks restores started through StartRestore so that only those
 * show result popups.
 */
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;

public class StoreManager : MonoBehaviour
{
    public const string ProductIdPremiumUpgrade = "premium_upgrade";

    public static StoreManager Instance { get; private set; }
    public bool IsBusy { get; private set; }

    [SerializeField]
    private UpgradePopup mUpgradePopup;

    private bool mIsRestoringManually = false;

    private StoreAssets mStoreAssets = new StoreAssets();
    /// <summary>
    /// Catalog given to SoomlaStore.Initialize: no currencies or packs, one good bought through the
    /// market at 1.99, listed in one category.
    /// </summary>
    public class StoreAssets : IStoreAssets
    {
        private const int Version = 1;
        
        /// <summary>
        /// A lifetime good is owned once, so a balance above 0 is what HasPurchased treats as
        /// bought.
        /// </summary>
        public static readonly VirtualGood ProductPremiumUpgrade = new LifetimeVG(
            "Premium Upgrade",
            "Disable all ads.",
            ProductIdPremiumUpgrade,
            new PurchaseWithMarket(ProductIdPremiumUpgrade, 1.99));
        
        private VirtualCurrency[] mVirtualCurrencies = new VirtualCurrency[] {};
        private VirtualGood[] mVirtualGoods = new VirtualGood[] { ProductPremiumUpgrade };
        private VirtualCurrencyPack[] mVirtualCurrencyPacks = new VirtualCurrencyPack[] {};
        private readonly VirtualCategory mGeneralCategory = new VirtualCategory("General",
            new List<string> { ProductIdPremiumUpgrade });

        public int GetVersion() { return Version; }
        public VirtualCurrency[] GetCurrencies() { return mVirtualCurrencies; }
        public VirtualGood[] GetGoods() { return mVirtualGoods; }
        public VirtualCurrencyPack[] GetCurrencyPacks() { return mVirtualCurrencyPacks; }
        public VirtualCategory[] GetCategories() { return new VirtualCategory[] { mGeneralCategory }; }
    }

	private void Awake()
	{
        StoreManager.Instance = this;        
		IsBusy = false;
	}

    /// <summary>
    /// Handlers are attached before Initialize so OnSoomlaStoreInitialized is subscribed before
    /// initialization can raise it.
    /// </summary>
    private void Start()
    {
        StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
        StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
        StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
        StoreEvents.OnMarketPurchase += OnMarketPurchase;

        StoreEvents.OnRestoreTransactionsStarted += OnRestoreTransactionsStarted;
        StoreEvents.OnRestoreTransactionsFinished += OnRestoreTransactionsFinished;
        StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;
    
        SoomlaStore.Initialize(mStoreAssets);  
    }

    public bool HasPurchased(string productId)
    {
        return StoreInventory.GetItemBalance(productId) > 0;
    }

    public void StartBackgroundService()
    {
        SoomlaStore.StartIabServiceInBg();
    }

    public void StopBackgroundService()
    {
        SoomlaStore.StopIabServiceInBg();
    }

    /// <summary>
    /// If transactions were already restored, the finish handler is called directly with success,
    /// skipping the store call but still showing the popup and refreshing the upgrade status.
    /// </summary>
    public void StartRestore()
    {
        IsBusy = true;
        mIsRestoringManually = true;

        if (SoomlaStore.TransactionsAlreadyRestored())
        {
            OnRestoreTransactionsFinished(true);
        }
        else
        {
            SoomlaStore.RestoreTransactions();
        }
    }

    /// <summary>
    /// IsBusy is set later by OnMarketPurchaseStarted, not here; the rest of the purchase flow runs
    /// in the event handlers.
    /// </summary>
    public void StartPurchase(string productId)
    {
        SoomlaStore.BuyMarketItem(productId, string.Empty);
    }

    /// <summary>
    /// forceSuccess treats the upgrade as bought whatever the balance says, and only that path
    /// shows the thank-you popup, so startup and restores update silently. Without the upgrade the
    /// cart is shown.
    /// </summary>
    private void UpdateUpgradeStatus(bool forceSuccess = false)
    {
        if (HasPurchased(ProductIdPremiumUpgrade) || forceSuccess)
        {
            AdManager.Instance.DisableAllAdsForever();
            ActionBar.Instance.SetCartVisibility(false);
            UpgradePopup.Instance.Close();

            if (forceSuccess)
            {
                PopupManager.Instance.CreatePopup(PopupManager.Template.OkButton, PopupManager.Importance.AlwaysOnTop,
                    "Upgrade Complete", "All ads will be banished. Thank you for your support!",
                    null, null, null, null, null, null, null);
            }
        }
        else
        {            
            ActionBar.Instance.SetCartVisibility(true);
        }
    }

    #region Event Handlers
    /// <summary>
    /// When the upgrade is owned, UpdateUpgradeStatus repeats the check, so DisableAllAdsForever
    /// runs a second time and the upgrade popup and cart are closed.
    /// </summary>
    private void OnSoomlaStoreInitialized()
    {
        if (HasPurchased(ProductIdPremiumUpgrade))
        {
            AdManager.Instance.DisableAllAdsForever();
        }
        else
        {
            AdManager.Instance.Initialize();
        }

        UpdateUpgradeStatus();
	}

    private void OnMarketPurchaseStarted(PurchasableVirtualItem item)
    {
        PopupManager.Instance.ShowBackground();
        IsBusy = true;
    }

    private void OnMarketPurchaseCancelled(PurchasableVirtualItem item)
    {
        PopupManager.Instance.HideBackground();
        IsBusy = false;
    }

    /// <summary>
    /// The purchased item is not checked; the catalog holds only the upgrade, so any purchase
    /// forces success.
    /// </summary>
    private void OnMarketPurchase(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
    {
        PopupManager.Instance.HideBackground();
        IsBusy = false;

        UpdateUpgradeStatus(forceSuccess: true);   
    }

    private void OnRestoreTransactionsStarted()
    {
        PopupManager.Instance.ShowBackground();
        IsBusy = true;
    }

    /// <summary>
    /// Result popups appear only for restores begun through StartRestore; other restores refresh
    /// the status silently on success. The manual flag is cleared whatever the outcome.
    /// </summary>
    private void OnRestoreTransactionsFinished(bool success)
    {
        PopupManager.Instance.HideBackground();
        IsBusy = false;

        if (success)
        {
            if (mIsRestoringManually)
            {
                PopupManager.Instance.CreatePopup(PopupManager.Template.OkButton, PopupManager.Importance.AlwaysOnTop,
                    "Restoration", "Any previous purchase has been restored.",
                    null, null, null, null, null, null, null);
            }

            UpdateUpgradeStatus();
        }
        else
        {
            if (mIsRestoringManually)
            {
                PopupManager.Instance.CreatePopup(PopupManager.Template.OkButton, PopupManager.Importance.AlwaysOnTop,
                    "Restoration Error", "There was problem connecting to the Google Play Store to restore your purchases. Please check your connection and try again.",
                    null, null, null, null, null, null, null);
            }
        }

        mIsRestoringManually = false;
    }

    /// <summary>
    /// Clears the busy and manual-restore flags and hides the background so the UI is not left
    /// waiting; no popup is shown.
    /// </summary>
    private void OnUnexpectedErrorInStore(string error)
    {
        PopupManager.Instance.HideBackground();
        IsBusy = false;
        mIsRestoringManually = false;
    }
    #endregion
}
