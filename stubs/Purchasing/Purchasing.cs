/* Stand-in for Unity IAP (UnityEngine.Purchasing), the store's billing service: only what IAPManager
 * calls. The store lists each product at its catalogue price, holds no receipt, and fails every
 * purchase and restore: it answers unpaid. Only tests set StandInStore.Paid; then a purchase completes
 * with a receipt shaped as Google Play's, kept for the whole process so a restarted app still finds it.
 * Callbacks run at once. */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Subscription }
	public enum PurchaseProcessingResult { Pending }
	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { PaymentDeclined }

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id });
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id;
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public string receipt
		{
			get { string r; return StandInStore.receipts.TryGetValue(definition.id, out r) ? r : null; }
		}
		public bool hasReceipt { get { return receipt != null; } }
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();
		public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener);
			foreach (var d in builder.products)
			{
				var meta = new ProductMetadata { localizedPriceString = StandInStore.PRICE };
				store.products.all.Add(new Product { definition = d, metadata = meta });
			}
			listener.OnInitialized(store, store);
		}
	}

	/* The store behind the calls above. */
	public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		internal const string PRICE = "¥480";
		internal static readonly Dictionary<string, string> receipts = new Dictionary<string, string>();
		static bool paid;

		/// <summary>
		/// For tests only: true lets purchases and restores succeed; false (the start) answers unpaid and
		/// forgets the receipts.
		/// </summary>
		public static bool Paid
		{
			get { return paid; }
			set { paid = value; if (!value) receipts.Clear(); }
		}

		readonly IStoreListener listener;
		readonly ProductCollection collection = new ProductCollection();

		internal StandInStore(IStoreListener listener) { this.listener = listener; }

		public ProductCollection products { get { return collection; } }

		public void InitiatePurchase(Product product, string payload)
		{
			if (!paid)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string token = Guid.NewGuid().ToString("N");
			string json = JsonConvert.SerializeObject(new
			{
				packageName = "com.example.viewer",
				productId = product.definition.id,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = 0,
				developerPayload = payload,
				purchaseToken = token,
				autoRenewing = true,
			});
			receipts[product.definition.id] = JsonConvert.SerializeObject(new
			{
				Store = "GooglePlay",
				TransactionID = token,
				Payload = JsonConvert.SerializeObject(new { json = json, signature = string.Empty }),
			});
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}

		public void ConfirmPendingPurchase(Product product)
		{
			Debug.Log("Stand-in store: purchase confirmed: " + product.definition.id);
		}

		public T GetExtension<T>() { return (T)(object)this; }

		public void RestoreTransactions(Action<bool> callback)
		{
			callback(paid && receipts.Count > 0);
		}
	}
}
