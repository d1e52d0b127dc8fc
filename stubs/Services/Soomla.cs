// Stand-in for the Soomla billing SDK: loads the catalogue from the IStoreAssets, prices each market
// item from the market's own price list (an item the market does not sell stays unpriced), and
// answers every purchase unpaid (cancelled) unless a test sets StoreStandIn.PayForTest. Events are
// raised later on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Soomla.Store
{
    /// <summary>
    /// Unlike a real purchase, where the market shows its own dialog and the player pays or backs
    /// out, this stub never asks the player. It cancels every purchase unless
    /// StoreStandIn.PayForTest is set.
    /// </summary>
    public class MarketItem
    {
        public string ProductId { get; }
        public double Price { get; }
        public string MarketPriceAndCurrency { get; internal set; }

        internal MarketItem(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }
    }

    public abstract class PurchaseType { }

    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem { get; }

        public PurchaseWithMarket(string productId, double price)
        {
            MarketItem = new MarketItem(productId, price);
        }
    }

    public abstract class VirtualItem
    {
        public string Name { get; }
        public string Description { get; }
        public string ItemId { get; }

        protected VirtualItem(string name, string description, string itemId)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
        }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType { get; }

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
        }
    }

    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType) { }
    }

    public class SingleUseVG : VirtualGood
    {
        public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount { get; }
        public string CurrencyItemId { get; }

        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }
    }

    public class VirtualCategory
    {
        public string Name { get; }
        public List<string> GoodItemIds { get; }

        public VirtualCategory(string name, List<string> goodItemIds)
        {
            Name = name;
            GoodItemIds = goodItemIds;
        }
    }

    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public static class StoreEvents
    {
        public static Action OnSoomlaStoreInitialized;
        public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static Action<PurchasableVirtualItem, string> OnItemPurchased;
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
        public static Action<int> OnUnexpectedStoreError;
    }

    public static class StoreStandIn
    {
        /// <summary>Stand-in only: when a test sets this, purchases are paid and come with a receipt.</summary>
        public static bool PayForTest;

        /// <summary>The market's own prices: the products the game's server sells, at their reference prices.</summary>
        public static readonly Dictionary<string, string> MarketPrices = new Dictionary<string, string>
        {
            { "chips_1", "$1.99" }, { "chips_2", "$4.99" }, { "chips_3", "$9.99" }, { "chips_4", "$19.99" },
            { "chips_5", "$49.99" }, { "chips_6", "$99.99" }, { "offer_chips", "$4.99" }
        };
    }

    public static class StoreInfo
    {
        private static PurchasableVirtualItem[] items = new PurchasableVirtualItem[0];

        public static void SetStoreAssets(IStoreAssets storeAssets)
        {
            var goods = storeAssets.GetGoods() ?? new VirtualGood[0];
            var packs = storeAssets.GetCurrencyPacks() ?? new VirtualCurrencyPack[0];
            items = goods.Cast<PurchasableVirtualItem>().Concat(packs).Where(i => i != null).ToArray();
        }

        internal static List<MarketItem> MarketItems()
        {
            return items.Select(i => (i.PurchaseType as PurchaseWithMarket)?.MarketItem)
                .Where(m => m != null)
                .GroupBy(m => m.ProductId)
                .Select(g => g.First())
                .ToList();
        }

        internal static PurchasableVirtualItem ByProductId(string productId)
        {
            return items.FirstOrDefault(i => (i.PurchaseType as PurchaseWithMarket)?.MarketItem.ProductId == productId);
        }
    }

    public static class SoomlaStore
    {
        private static readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);

        public static bool Initialized { get; private set; }

        public static void Initialize(IStoreAssets storeAssets)
        {
            StoreInfo.SetStoreAssets(storeAssets);
            Initialized = true;
            EngineLoop.Post(() => StoreEvents.OnSoomlaStoreInitialized?.Invoke());
            RefreshInventory();
        }

        public static void RefreshInventory()
        {
            EngineLoop.Post(() =>
            {
                var marketItems = StoreInfo.MarketItems().Where(m => StoreStandIn.MarketPrices.ContainsKey(m.ProductId)).ToList();
                foreach (var m in marketItems)
                {
                    m.MarketPriceAndCurrency = StoreStandIn.MarketPrices[m.ProductId];
                }
                StoreEvents.OnMarketItemsRefreshFinished?.Invoke(marketItems);
            });
        }

        public static void BuyMarketItem(string productId, string payload)
        {
            EngineLoop.Post(() =>
            {
                var item = StoreInfo.ByProductId(productId);
                if (!StoreStandIn.PayForTest || item == null)
                {
                    StoreEvents.OnMarketPurchaseCancelled?.Invoke(item);
                    return;
                }
                StoreEvents.OnMarketPurchase?.Invoke(item, payload, Receipt(productId, payload));
                StoreEvents.OnItemPurchased?.Invoke(item, payload);
            });
        }

        private static Dictionary<string, string> Receipt(string productId, string payload)
        {
            string originalJson = JsonConvert.SerializeObject(new
            {
                orderId = "order." + LocalIds.RandomDigits(20),
                productId,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                developerPayload = payload,
                purchaseToken = LocalIds.Random(24)
            });
            // The signature is an HMAC under a key drawn fresh for each process, so nothing
            // outside this process can check it. A Google Play receipt carries an RSA signature
            // that is checked with the app's public key.
            using var hmac = new HMACSHA256(signingKey);
            string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(originalJson)));
            return new Dictionary<string, string> { { "originalJson", originalJson }, { "signature", signature } };
        }
    }
}
