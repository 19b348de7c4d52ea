// Stand-in for the Soomla store (Google Play billing). There is no billing here, so the game
// always stays unpaid: a purchase starts and is cancelled, a restore finishes with nothing
// restored, and every balance is 0 unless a test's own call to StoreInventory.GiveItem gives it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public abstract class PurchaseType
    {
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public PurchaseWithMarket(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }

        public string ProductId { get; private set; }
        public double Price { get; private set; }
    }

    public abstract class PurchasableVirtualItem
    {
        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
            PurchaseType = purchaseType;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ItemId { get; private set; }
        public PurchaseType PurchaseType { get; private set; }
    }

    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }

    // A good bought once and kept for ever
    public class LifetimeVG : VirtualGood
    {
        public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class VirtualCurrency
    {
    }

    public class VirtualCurrencyPack
    {
    }

    public class VirtualCategory
    {
        public VirtualCategory(string name, List<string> goodsItemIds)
        {
            Name = name;
            GoodsItemIds = goodsItemIds;
        }

        public string Name { get; private set; }
        public List<string> GoodsItemIds { get; private set; }
    }

    public static class StoreEvents
    {
#pragma warning disable CS0067 // no purchase succeeds and no store error happens here
        public static event Action OnSoomlaStoreInitialized;
        public static event Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
        public static event Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static event Action OnRestoreTransactionsStarted;
        public static event Action<bool> OnRestoreTransactionsFinished;
        public static event Action<string> OnUnexpectedErrorInStore;
#pragma warning restore CS0067

        internal static void Initialized() { OnSoomlaStoreInitialized?.Invoke(); }
        internal static void PurchaseStarted(PurchasableVirtualItem item) { OnMarketPurchaseStarted?.Invoke(item); }
        internal static void PurchaseCancelled(PurchasableVirtualItem item) { OnMarketPurchaseCancelled?.Invoke(item); }
        internal static void RestoreStarted() { OnRestoreTransactionsStarted?.Invoke(); }
        internal static void RestoreFinished(bool success) { OnRestoreTransactionsFinished?.Invoke(success); }
    }

    public static class SoomlaStore
    {
        private static IStoreAssets sAssets;
        private static bool sRestored;

        public static void Initialize(IStoreAssets storeAssets)
        {
            sAssets = storeAssets;
            StoreEvents.Initialized();
        }

        // The billing service would be kept running in the background; there is none here
        public static void StartIabServiceInBg()
        {
        }

        /// <summary>
        /// This stops nothing, just as StartIabServiceInBg starts nothing.
        /// </summary>
        public static void StopIabServiceInBg()
        {
        }

        public static bool TransactionsAlreadyRestored()
        {
            return sRestored;
        }

        public static void RestoreTransactions()
        {
            StoreEvents.RestoreStarted();
            sRestored = true;
            Engine.Print("Store: restored purchases (none found)");
            StoreEvents.RestoreFinished(true);
        }

        public static void BuyMarketItem(string productId, string payload)
        {
            // The payload is ignored here, and the good is looked up by its ItemId among the goods
            // of the assets passed to Initialize, so Initialize must run first; an id that no good
            // has gives a null item to both events.
            VirtualGood item = Array.Find(sAssets.GetGoods(), good => good.ItemId == productId);
            StoreEvents.PurchaseStarted(item);
            Engine.Print("Store: purchase of " + productId + " cancelled (no billing here)");
            StoreEvents.PurchaseCancelled(item);
        }
    }

    public static class StoreInventory
    {
        private static Dictionary<string, int> sBalances = new Dictionary<string, int>();

        public static int GetItemBalance(string itemId)
        {
            return sBalances.TryGetValue(itemId, out int balance) ? balance : 0;
        }

        // Only a test's own call gives an item; nothing in a run does
        public static void GiveItem(string itemId, int amount)
        {
            sBalances[itemId] = GetItemBalance(itemId) + amount;
        }
    }
}
