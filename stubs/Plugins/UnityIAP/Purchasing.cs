// Stand-in for Unity IAP (UnityEngine.Purchasing): the store initializes at once with the products asked for; every purchase fails as unpaid.
// StandInStoreController.StandInPaid is a switch for tests ONLY: only code among the tests may set it (to make a purchase succeed).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = id;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string currencyCode, decimal price)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			isoCurrencyCode = currencyCode;
			localizedPrice = price;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase
		{
			get { return true; }
		}
	}

	public class ProductCollection
	{
		private readonly List<Product> m_Products = new List<Product>();

		internal void Add(Product product)
		{
			m_Products.Add(product);
		}

		public Product WithID(string id)
		{
			return m_Products.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	/// <summary>
	/// The purchasing module of the platform's store (none is reached here).
	/// </summary>
	public class StandardPurchasingModule
	{
		private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return s_Instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

		private ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if(!m_Products.Exists(d => d.id == id))
				m_Products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Initializes at once: every product added to the builder is available, titled by its id, at a plain
		/// default price of 0.99 USD ("$0.99"), and the listener's OnInitialized is called before this returns.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStoreController controller = new StandInStoreController(listener);
			foreach(ProductDefinition definition in builder.m_Products)
			{
				controller.products.Add(new Product(definition, new ProductMetadata("$0.99", definition.id, "USD", 0.99m)));
			}
			listener.OnInitialized(controller, new StandInExtensionProvider());
		}
	}

	/// <summary>
	/// The store here: a purchase is declined as unpaid (OnPurchaseFailed with PaymentDeclined),
	/// unless a test has set StandInPaid, in which case it goes through ProcessPurchase.
	/// </summary>
	public class StandInStoreController : IStoreController
	{
		/// <summary>
		/// For tests ONLY: only code among the tests may set it. Default false (every purchase is unpaid).
		/// </summary>
		public static bool StandInPaid = false;

		private readonly IStoreListener m_Listener;
		private readonly ProductCollection m_Products = new ProductCollection();

		internal StandInStoreController(IStoreListener listener)
		{
			m_Listener = listener;
		}

		public ProductCollection products
		{
			get { return m_Products; }
		}

		public void InitiatePurchase(Product product)
		{
			if(StandInPaid)
			{
				Debug.Log(string.Format("[IAP] purchase {0} paid", product.definition.id));
				m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
			else
			{
				Debug.Log(string.Format("[IAP] purchase {0} declined: unpaid", product.definition.id));
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
		}
	}

	internal class StandInExtensionProvider : IExtensionProvider, IAppleExtensions
	{
		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T ? (T)(object)this : default(T);
		}

		/// <summary>
		/// Nothing was ever bought here, so nothing is restored: the callback is told the restore went through.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			if(callback != null)
				callback(true);
		}
	}
}
