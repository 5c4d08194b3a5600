/*
 * In-app purchase shop for credit packs. Entering the state subscribes to the IAPManager buy and
 * init events, then fills the product labels right away. If the store is not initialized yet, it
 * starts initialization and refills the labels when OnInit fires. Buy buttons call IAPManager.Buy
 * with the product id. A successful buy adds coins parsed from the id, and a failed buy shows an
 * OK popup. Leave unsubscribes all three handlers.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using JalbeVio;

public sealed class ShopState : GameMenuState
{
    public struct SProduct
    {
        public string Id;
        public double Price;

        public SProduct(string id, double price)
        {
            Id = id;
            Price = price;
        }
    }

    /// <summary>
    /// Fallback product table: InitProductArea indexes it with (int)EConsumable, so entry order
    /// must follow the enum's numeric values. Each Id is also the name of the product's object in
    /// the GUI.
    /// </summary>
    public static readonly SProduct[] c_Products = new SProduct[]
    {
        new SProduct(EConsumable.credits_x10.ToString(), 0.99),
        new SProduct(EConsumable.credits_x30.ToString(), 1.99),
    };
    private const float c_BackButtonThreshold = 600.0f;
    private const float c_BuyButtonThreshold = 300.0f;
    private const string c_BackgroundName = "Background";
    /// <summary>
    /// Prefix removed from a product id to get the credit count, e.g. "credits_x30" loses 9
    /// characters and leaves "30".
    /// </summary>
    private const string c_CreditsProductBaseID = "credits_x";

    private bool m_IAPInitialized;

    public ShopState()
	{
	}

	public override void Initialize()
	{
        base.Initialize();
    }

    protected override void OnGuiLoaded(GameObject root)
    {
        base.OnGuiLoaded(root);
        root.transform.parent = Root;

        CreateMenuElement(root, "Back", OnBackButton, c_BackButtonThreshold);

        GameObject background = Finder.FindGameObject(root, c_BackgroundName);
        if (background.IsValid(c_BackgroundName))
        {
            background.transform.position = new Vector3(0.0f, 0.0f, 2.0f);
        }
    }

	public override void Enter()
	{
		base.Enter();

        IAPManager.OnBuySucceed += OnBuySucceed;
        IAPManager.OnBuyFailed += OnBuyFailed;
        // OnIAPInit runs at once with the current state, so labels show store prices if the store
        // is ready and fallback prices otherwise. The OnInit subscription refreshes them once
        // initialization finishes.
        m_IAPInitialized = IAPManager.Instance.IsInitialized();
        OnIAPInit(m_IAPInitialized);
        if (!m_IAPInitialized)
        {
            IAPManager.OnInit += OnIAPInit;
            IAPManager.Instance.Initialize();
        }
	}

	public override void Leave()
	{
		base.Leave();

        IAPManager.OnBuySucceed -= OnBuySucceed;
        IAPManager.OnBuyFailed -= OnBuyFailed;
        // Removing OnInit is harmless even if it was never added, since removing an absent
        // delegate from a C# event does nothing.
        IAPManager.OnInit -= OnIAPInit;
    }

	public override void OnEscape()
	{
		OnBackButton ();
	}

    private void InitProductArea(Transform root, EConsumable consumable, bool initResult)
    {
        // Example: EConsumable.credits_x30 cast to int picks whichever entry sits at that index,
        // which is "credits_x30" at 1.99 only while the array and enum orders agree.
        var product = c_Products[(int)consumable];
        GameObject productStuffs = Finder.FindGameObject(root, product.Id, false);
        if (productStuffs.IsValid(product.Id))
        {
            // The lambda captures this product's Id, so each buy button buys its own product.
            var ativateBtn = CreateMenuElement(productStuffs, "BuyBtn", () => OnProductButton(product.Id), c_BuyButtonThreshold);
            ativateBtn.Activate(true);

            var textMesh = Finder.FindComponent<tk2dTextMesh>(productStuffs, "Label");
            if (textMesh.IsValid("Label"))
            {
                string title = null;
                string price = null;
                UnityEngine.Purchasing.Product iapProduct = null;
                if (initResult)
                {
                    iapProduct = IAPManager.Instance.GetProduct(product.Id);
                }
                // Store metadata is preferred: first the localized price string, otherwise the
                // numeric price with two decimals followed by the ISO currency code.
                if (iapProduct != null)
                {
                    if (!string.IsNullOrEmpty(iapProduct.metadata.localizedPriceString))
                    {
                        price = iapProduct.metadata.localizedPriceString;
                    }
                    else
                    {
                        price = string.Format("{0}{1}", iapProduct.metadata.localizedPrice.ToString("F2"), iapProduct.metadata.isoCurrencyCode);
                    }
                    title = iapProduct.metadata.localizedTitle;
                }
                if (string.IsNullOrEmpty(price))
                {
                    // IAP not initialized, use the product price
                    price = string.Format("{0}€", product.Price.ToString("F2"));
                }
                if (string.IsNullOrEmpty(title))
                {
                    title = product.Id;
                }
                // With no store data the label reads like "credits_x10 (0.99€)", because the title
                // falls back to the product id.
                string txt = string.Format("{0} ({1})", title, price);
                textMesh.SetupTk2dTextMesh(txt);
            }
        }
    }

    private void OnIAPInit(bool result)
    {
        InitProductArea(Root, EConsumable.credits_x10, result);
        InitProductArea(Root, EConsumable.credits_x30, result);
    }

	private void OnBackButton()
	{
        AskForNewState<UpgradesTreeState>();
	}

    private void OnProductButton(string productId)
    {
        IAPManager.Instance.Buy(productId);
    }

    private void OnBuySucceed(string productId, bool restoring)
    {
        var product = IAPManager.Instance.GetProduct(productId);
        if (product != null)
        {
            // "credits_x10" -> "10" -> wtf I hope it's an int
            string creditAmountTxt = productId.Remove(0, c_CreditsProductBaseID.Length);

            byte creditAmount;
            // Parsing into a byte fails for non-numeric text or values above 255; in that case 10
            // credits are granted.
            if (!byte.TryParse(creditAmountTxt, out creditAmount))
            {
                creditAmount = 10;
            }
            m_Owner.PlayerCoins += creditAmount;

            // The credits are added before the confirmation popup, which names the store's
            // localized title of the product.
            OpenPopupOk(string.Format(Localization.GetLocalizedText("ItemPurchased"), product.metadata.localizedTitle));
        }
    }

    private void OnBuyFailed()
    {
        OpenPopupOk(string.Format(Localization.GetLocalizedText("PurchaseFailed"), string.Empty));
    }

    public enum EZOrder : byte
    {
        Invalid = 0,
        Near = 1,
        Background = 2,
        Far = 3,
    }
}
