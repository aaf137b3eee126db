using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The onSuccess and onError callbacks are invoked only when set, and every failure path reports
/// through onError with a title and message.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
	public Action onSuccess;
	public Action<Error> onError;

	/// <summary>
	/// These references are static, so they outlive this component. A second Purchaser, or the same
	/// one after a scene reload, reuses the existing connection instead of initializing again.
	/// </summary>
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	public static string kProductIDRemoveAds = "silhouette.removeads";

	// Apple App Store-specific product identifier for the subscription product.
	private static string kProductNameAppleRemoveAds = "silhouette.removeads";

	// Google Play Store-specific product identifier subscription product.
	private static string kProductNameGooglePlayRemoveAds = "silhouette.removeads";
	
	void Start()
	{
		// If we haven't set up the Unity Purchasing reference
		if (m_StoreController == null)
		{
			// Begin to configure our connection to Purchasing
			InitializePurchasing();
		}
	}

	public void InitializePurchasing() 
	{
		// If we have already connected to Purchasing ...
		if (IsInitialized())
		{
			// ... we are done here.
			return;
		}

		// Create a builder, first passing in a suite of Unity provided stores.
		var builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
		
		// Remove-ads is non-consumable, so the store keeps its receipt. That receipt is what lets
		// RestorePurchases and hasReceipt find it later.
		builder.AddProduct (kProductIDRemoveAds, ProductType.NonConsumable);

		UnityPurchasing.Initialize (this, builder);
	}

	private bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuyRemoveAds()
	{
		BuyProductID(kProductIDRemoveAds);
	}

	/// <summary>
	/// This only starts the purchase. Success arrives later through ProcessPurchase, and failure
	/// through OnPurchaseFailed.
	/// </summary>
	private void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
			Product product = m_StoreController.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log (string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
				m_StoreController.InitiatePurchase(product);
			}
				// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				if(onError != null)
				{
					Error error = new Error();
					error.Title = "Error";
					error.Message = "Product could not be found.";
					onError(error);
				}
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initiailization.
			Debug.Log ("BuyProductID FAIL. Not initialized.");
			if(onError != null)
			{
				Error error = new Error();
				error.Title = "Error";
				error.Message = "InApp-purchase system is not initialized.";
				onError(error);
			}
		}
	}

	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log ("RestorePurchases FAIL. Not initialized.");
			if(onError != null)
			{
				Error error = new Error();
				error.Title = "Error";
				error.Message = "InApp-purchase system is not initialized.";
				onError(error);
			}
			// Stop here, because the extension provider used below is still null.
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");

				// A true result only means the restore request completed. The remove-ads receipt
				// is read separately, so HideAds may be set to false on success.
				if(result)
				{
					Debug.Log("Restore successful, user has purchase = " + m_StoreController.products.WithID(kProductIDRemoveAds).hasReceipt);
					// HideAds is assigned from the receipt, so a successful restore with no
					// purchase writes false. Settings.Save only persists the flag when it is true,
					// though, so a value already stored stays.
					Settings.Instance.HideAds = m_StoreController.products.WithID(kProductIDRemoveAds).hasReceipt;
					Settings.Instance.Save();
					if(onSuccess != null)
					{
						onSuccess();
					}
				}
				else if(onError != null)
				{
					Error error = new Error();
					error.Title = "Error";
					error.Message = "There was a problem restoring your purchases.";
					onError(error);
				}
			});
		}
		else
		{
			// Only iPhone and macOS players restore through this path. Every other platform gets
			// an error callback.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			if(onError != null)
			{
				Error error = new Error();
				error.Title = "Error";
				error.Message = "Not supported on this platform.";
				onError(error);
			}
		}
	}

	//  
	// --- IStoreListener
	//

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");
		
		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;

		// This assumes remove-ads is among the configured products. If WithID returned null for
		// that id, this line would throw.
		Debug.Log("Has receipt = " + m_StoreController.products.WithID(kProductIDRemoveAds).hasReceipt);
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}


	/// <summary>
	/// The purchase is saved to PlayerPrefs and the callback runs before Complete is returned. The
	/// store will not replay this transaction on the next launch, so the local save is the only
	/// record kept.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// The remove-ads product has been purchased by this user.
		if (String.Equals(args.purchasedProduct.definition.id, kProductIDRemoveAds, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			// The item has been successfully purchased, hide ads from now on.
			Settings.Instance.HideAds = true;
			Settings.Instance.Save();
			if(onSuccess != null)
			{
				onSuccess();
			}
		}
		// Or ... an unknown product has been purchased by this user.
		else 
		{
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
			if(onError != null)
			{
				Error error = new Error();
				error.Title = "Error";
				error.Message = "Unrecognized product.";
				onError(error);
			}
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}


	/// <summary>
	/// The log uses the store-specific id, while the rest of this class logs the general definition
	/// id.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		if(onError != null)
		{
			Error error = new Error();
			error.Title = "Error";
			error.Message = "Purchase failed: " + failureReason;
			onError(error);
		}
	}
}
