/*
 * Wraps Unity IAP as a singleton. Initialize registers the controller's consumable and
 * non-consumable ids plus four test ids, then starts UnityPurchasing with this object as its store
 * listener, and the store answers through the IStoreListener callbacks. Requests made before the
 * store is connected are parked by CheckInit and then replayed or failed when OnInitialized or
 * OnInitializeFailed fires. Results reach the game through static delegates, not return values.
 * s_Controller must be assigned before Initialize runs, because its product lists are read there.
 */
using UnityEngine;
using UnityEngine.Purchasing;


namespace JalbeVio {
    public class IAPManager : ManagerBase<IAPManager>, IStoreListener {
        // classes
        public interface IController {
            string[] Consumables {get;}
            string[] NonConsumables {get;}
        }

        // delegates
        public delegate void BoolDlg(bool result);
        public delegate void BuySucceedDlg(string productId, bool restoring);
        public delegate void BuyFailedDlg();

        // events
        public static BoolDlg OnInit;
        public static BuySucceedDlg OnBuySucceed;
        public static BuyFailedDlg OnBuyFailed;
        public static BoolDlg OnRestore;

        // supersingleton interface
        public static IController s_Controller = null;


        // singleton interface
        IAPManager() {}

        /// <summary>
        /// Returns the instance already held by SingletonConstructor if there is one. Otherwise,
        /// when no creator is registered for this type, it logs a warning, registers itself as the
        /// creator and then builds a new instance.
        /// </summary>
        public static XKObject CreateInstance() {
            if (SingletonConstructor.ContainsInstance(typeof(IAPManager))) {
                return SingletonConstructor.GetInstanceTable(typeof(IAPManager));
            }

            if (!SingletonConstructor.ContainsConstructor(typeof(IAPManager))) {
                XKLog.Log("Warning", "IAPManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(IAPManager), CreateInstance);
            }

            return new IAPManager();
        }

        // methods
        public override void Initialize() {
            base.Initialize();

            s_Controller.IsValid("IAPController");
            Singleton<AnalyticsManager>.GetInstance(out m_AnalyticsManager);

            // When the store is already connected, only the base setup and the analytics lookup
            // run again; UnityPurchasing is not initialized a second time.
            if (IsInitialized()) {
                return;
            }
            // Marks initialization as in flight so that CheckInit does not start a second one
            // while the store callback is pending.
            m_Initializing = true;

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module); 

            {
                string[] array = s_Controller.Consumables;
                if (array != null) {
                    for (int i = 0; i < array.Length; i++) {
                        builder.AddProduct(array[i], ProductType.Consumable);
                    }
                }                
            }

            {
                string[] array = s_Controller.NonConsumables;
                if (array != null) {
                    for (int i = 0; i < array.Length; i++) {
                        builder.AddProduct(array[i], ProductType.NonConsumable);
                    }
                }                
            }

            // The four entries of c_TestPurchased; BuyTest indexes the same array with an
            // ETestPurchase value cast to int.
            for (int i = 0; i < 4; i++) {
                builder.AddProduct(c_TestPurchased[i], ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public override void Shutdown() {
            base.Shutdown();

            m_Controller = null;
            m_Provider = null;
            m_ActionAfterInit = null;
            m_ErrorAfterInit = null;
        }

        public static string Tag {
            get { return c_Tag; }
        }

        /// <summary>
        /// Both handles are set only in OnInitialized and cleared in Shutdown, so after a shutdown
        /// this reports false again.
        /// </summary>
        public bool IsInitialized() {
            return m_Controller != null && m_Provider != null;
        }

        /// <summary>
        /// Returns null before initialization, so callers cannot tell a missing product from a
        /// store that is not connected yet.
        /// </summary>
        public Product GetProduct(string productId) {
            if (!IsInitialized()) {
                return null;
            }

            return m_Controller.products.WithID(productId);
        }

        public void Buy(string productId) {
            // If the store is not ready, this closure repeats the same purchase once
            // initialization succeeds, and the failure closure raises OnBuyFailed if
            // initialization fails.
            System.Action action = () => {
                Buy(productId);
            };

            if (!CheckInit(action, () => {if (OnBuyFailed != null) OnBuyFailed();})) {
                return;
            }

            var product = m_Controller.products.WithID(productId);
            // An unknown id and a product the store marks as unavailable both end in OnBuyFailed
            // without contacting the store.
            if (product != null && product.availableToPurchase) {
                XKLog.Log(c_Tag, string.Format("IAPManager.BuyProduct - Purchasing product asychronously: '{0}'", product.definition.id));
                m_Controller.InitiatePurchase(product);
            }
            else {
                XKLog.Log("Error", "IAPManager.BuyProduct - not found or is not available for purchase " + productId);
                if (OnBuyFailed != null) {
                    OnBuyFailed();
                }
            }
        }

        public void BuyTest(ETestPurchase product) {
            Buy(c_TestPurchased[(int)product]);
        }

        public void RestorePurchases() {
            if (!CheckInit(RestorePurchases, null)) {
                return;
            }

            // m_Restoring stays true until OnRestoreTransactions runs, so any purchase processed
            // in between reaches OnBuySucceed flagged as a restore.
            m_Restoring = true;
            // Only iOS and macOS players make an explicit restore call. On other platforms the
            // completion runs at once with true, and the restore flag is set and cleared within
            // this call.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
                IAppleExtensions apple = m_Provider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions(OnRestoreTransactions);
            } else {
                OnRestoreTransactions(true);
            }
        }

        void OnRestoreTransactions(bool result) {
            XKLog.Log(c_Tag, string.Format("IAPManager.OnRestoreTransactions - Result:{0}. If no further messages, no purchases available to restore.", result.ToString()));
            m_Restoring = false;
            if (OnRestore != null) {
                OnRestore(result);
            }
        }

        /// <summary>
        /// Returns true when the store is ready. Otherwise it stores both callbacks, replacing any
        /// left by an earlier call, so only the latest pending request is replayed. It then starts
        /// initialization unless one is already running, and returns false.
        /// </summary>
        bool CheckInit(System.Action initSuccess, System.Action initFailure) {
            if (!IsInitialized()) {
                m_ActionAfterInit = initSuccess;
                m_ErrorAfterInit = initFailure;
                if (!m_Initializing) {
                    Initialize();
                }
                return false;
            }
            return true;
        }

        // interface IStoreListener
        public void OnInitializeFailed(InitializationFailureReason error) {
            // The pending success action is dropped and the pending failure action runs once, so a
            // parked Buy reports OnBuyFailed. A parked RestorePurchases passes null and gets no
            // callback.
            XKLog.Log("Error", "IAPManager.OnInitializeFailed " + error.ToString());

            if (OnInit != null) {
                OnInit(false);
            }

            m_Initializing = false;
            m_ActionAfterInit = null;
            if (m_ErrorAfterInit != null) {
                m_ErrorAfterInit();
                m_ErrorAfterInit = null;
            }
        }

        /// <summary>
        /// Each processed purchase is logged, recorded both as an analytics transaction and as a
        /// sink resource event with its localized price and currency, and then reported. Returning
        /// Complete tells Unity IAP that the purchase needs no later confirmation.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
            var product = e.purchasedProduct;
            var metadata = product.metadata;
            var id = product.definition.id;
            XKLog.Log(c_Tag, string.Format("IAPManager.ProcessPurchase {0} {1}{2}", id, metadata.localizedPrice, metadata.isoCurrencyCode));
            m_AnalyticsManager.Transaction(id, (decimal)metadata.localizedPrice, metadata.isoCurrencyCode);
            
            CalsaRa.Analytics.CalsaRaAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, metadata.isoCurrencyCode, (float)metadata.localizedPrice, c_Tag, id);

            if (OnBuySucceed != null) {
                OnBuySucceed(id, m_Restoring);
            }

            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
            XKLog.Log("Error", string.Format("IAPManager.OnPurchaseFailed Product: '{0}', PurchaseFailureReason: {1}", i.definition.storeSpecificId, p.ToString()));

            if (OnBuyFailed != null) {
                OnBuyFailed();
            }
        }

        /// <summary>
        /// The handles are stored first so that IsInitialized is already true when the OnInit
        /// handlers and the parked action run. The parked action can therefore call Buy or
        /// RestorePurchases and pass CheckInit straight away.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
            XKLog.Log(c_Tag, "IAPManager.OnInitialized");

            m_Controller = controller;
            m_Provider = extensions;

            if (OnInit != null) {
                OnInit(true);
            }

            m_Initializing = false;
            m_ErrorAfterInit = null;
            if (m_ActionAfterInit != null) {
                m_ActionAfterInit();
            }
        }

        // members
        private const string c_Tag = "IAP";

        /// <summary>
        /// Reserved Android test product ids, registered as consumables in Initialize.
        /// </summary>
        public static string[] c_TestPurchased = new []{"android.test.purchased", "android.test.canceled", "android.test.refunded", "android.test.item_unavailable"};

        // componants
        private AnalyticsManager m_AnalyticsManager;

        private IStoreController m_Controller;
        private IExtensionProvider m_Provider;
        private bool m_Initializing = false;
        private bool m_Restoring = false;

        private System.Action m_ActionAfterInit = null;
        private System.Action m_ErrorAfterInit = null;
    }
}
