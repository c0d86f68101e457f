// Stand-in for the Soomla store (in-app billing): a plain billing stand-in; every purchase answers unpaid (cancelled) unless a test's own call sets it to answer paid.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Soomla.Store {
	public class SoomlaEntity {
		public string Name;
		public string Description;
		public string ItemId;

		protected SoomlaEntity(string name, string description, string itemId) {
			Name = name;
			Description = description;
			ItemId = itemId;
		}
	}

	public class VirtualItem : SoomlaEntity {
		protected VirtualItem(string name, string description, string itemId) : base(name, description, itemId) {}
	}

	public class PurchaseType {}

	public class PurchaseWithMarket : PurchaseType {
		public readonly string ProductId;
		public readonly double Price;

		public PurchaseWithMarket(string productId, double price) {
			ProductId = productId;
			Price = price;
		}
	}

	public class PurchasableVirtualItem : VirtualItem {
		public readonly PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId) {
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrency : VirtualItem {
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) {}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public readonly int CurrencyAmount;
		public readonly string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public class VirtualGood : PurchasableVirtualItem {
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) {}
	}

	public class VirtualCategory {}

	public interface IStoreAssets {
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public static class StoreEvents {
		public static Action OnSoomlaStoreInitialized;
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
	}

	public static class SoomlaStore {
		internal static IStoreAssets assets;

		public static void Initialize(IStoreAssets storeAssets) {
			assets = storeAssets;
			if (StoreEvents.OnSoomlaStoreInitialized != null) StoreEvents.OnSoomlaStoreInitialized();
		}

		public static void StartIabServiceInBg() {}

		public static void StopIabServiceInBg() {}
	}

	public static class StoreInventory {
		private static bool paid;

		/// <summary>For a test's own use only: makes the store answer the next purchases paid.</summary>
		public static void AnswerPaidForTest(bool answerPaid) {
			paid = answerPaid;
		}

		/// <summary>Opens the store for the pack; its answer comes on the next frame: cancelled, unless a test set it paid.</summary>
		public static void BuyItem(string itemId, string payload) {
			VirtualCurrencyPack pack = Array.Find(SoomlaStore.assets.GetCurrencyPacks(), p => p.ItemId == itemId);
			if (pack == null) throw new ArgumentException("no store item " + itemId);
			bool answerPaid = paid;
			Player.Post(() => {
				if (!answerPaid) {
					if (StoreEvents.OnMarketPurchaseCancelled != null) StoreEvents.OnMarketPurchaseCancelled(pack);
					return;
				}
				string receipt = JsonSerializer.Serialize(new Dictionary<string, string> {
					{ "orderId", "standin." + Guid.NewGuid().ToString("N") },
					{ "productId", ((PurchaseWithMarket) pack.PurchaseType).ProductId },
					{ "developerPayload", payload }
				});
				if (StoreEvents.OnMarketPurchase != null)
					StoreEvents.OnMarketPurchase(pack, payload, new Dictionary<string, string> { { "originalJson", receipt }, { "signature", "" } });
			});
		}
	}
}
