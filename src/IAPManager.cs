/*
 * Holds the store's monthly subscription. Start initializes the store with the product, and the
 * store's callbacks set Common.itemPrice and Common.purchaseStatus, which Top and Config read. A
 * purchase started by BuySubscription posts its receipt through HttpRequestManager, which confirms
 * the pending purchase here once the server has answered.
 */
using UnityEngine;
using UnityEngine.Purchasing;

/* 課金を管理するクラス */
public class IAPManager : SingletonMonoBehaviour<IAPManager>, IStoreListener
{
	public const string PRODUCT_ID = "subscription_monthly";

	IStoreController controller;
	IExtensionProvider extensions;

	void Start()
	{
		Debug.Log("IAPManager Start!!");
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		builder.AddProduct(PRODUCT_ID, ProductType.Subscription);
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		this.controller = controller;
		this.extensions = extensions;
		Product product = controller.products.WithID(PRODUCT_ID);
		Common.itemPrice = product.metadata.localizedPriceString;
		// Top reads RECEIPT as a receipt still to be posted and PURCHASING as none.
		Common.purchaseStatus = product.hasReceipt ? Common.PURCHASE_STATUS_RECEIPT : Common.PURCHASE_STATUS_PURCHASING;
		Debug.Log("IAP初期化成功 価格:" + Common.itemPrice + " レシート:" + product.hasReceipt);
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("IAP初期化失敗:" + error);
		Common.purchaseStatus = Common.PURCHASE_STATUS_FAILED;
	}

	public string getReceipt()
	{
		if (controller == null) return null;
		Product product = controller.products.WithID(PRODUCT_ID);
		return product.hasReceipt ? product.receipt : null;
	}

	public bool checkReceipt()
	{
		return getReceipt() != null;
	}

	public void BuySubscription()
	{
		Common.purchaseType = Common.PURCHASE_TYPE_BUY;
		if (controller == null)
		{
			Common.purchaseStatus = Common.PURCHASE_STATUS_FAILED;
			return;
		}
		Common.purchaseStatus = Common.PURCHASE_STATUS_PURCHASING;
		Debug.Log("購入処理開始");
		// The OpenID goes with the purchase; Top reads it back from the receipt.
		controller.InitiatePurchase(controller.products.WithID(PRODUCT_ID), UserData.OpenID);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Debug.Log("購入完了:" + e.purchasedProduct.definition.id);
		Common.purchaseStatus = Common.PURCHASE_STATUS_RECEIPT;
		// Only a purchase from BuySubscription is posted; the post sets SUCCESS or FAILED and
		// calls ConfirmPendingPurchase.
		if (Common.purchaseType == Common.PURCHASE_TYPE_BUY)
		{
			StartCoroutine(HttpRequestManager.Instance.ProcessPostReciept(e.purchasedProduct.receipt));
		}
		return PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.Log("購入失敗:" + reason);
		Common.purchaseStatus = Common.PURCHASE_STATUS_FAILED;
	}

	public void RestorePurchases()
	{
		Common.purchaseType = Common.PURCHASE_TYPE_RESTORE;
		if (controller == null)
		{
			Common.purchaseStatus = Common.PURCHASE_STATUS_FAILED;
			return;
		}
		Common.purchaseStatus = Common.PURCHASE_STATUS_PURCHASING;
		Debug.Log("リストア処理開始");
		extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
		{
			Debug.Log("リストア結果:" + result);
			string receipt = getReceipt();
			if (result && receipt != null)
			{
				StartCoroutine(HttpRequestManager.Instance.ProcessPostRecieptIOS(receipt));
			}
			else
			{
				Common.purchaseStatus = Common.PURCHASE_STATUS_FAILED;
			}
		});
	}

	public void ConfirmPendingPurchase()
	{
		controller.ConfirmPendingPurchase(controller.products.WithID(PRODUCT_ID));
	}
}
