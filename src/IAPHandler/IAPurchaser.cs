/*
 * Wraps Unity IAP for one non-consumable product that unlocks levels, and saves ownership in
 * PlayerPrefs. The constructor starts store initialization, and later OnInitialized or
 * OnInitializeFailed clears the InitializeProcess flag. BuyUnlockLevels is a coroutine that waits
 * on that flag, starts a purchase, then polls BuyProcess until ProcessPurchase or OnPurchaseFailed
 * clears it. The caller's callback is held in purchase_processing so store callbacks can report
 * failures, while success is reported by the coroutine once it sees UnlockLevel set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPurchaser : IStoreListener
{
    /// <summary>
    /// Static, so every instance shares the controller stored by the most recent OnInitialized.
    /// </summary>
    private static IStoreController         m_StoreController;
    private static IExtensionProvider       m_StoreExtensionProvider;

    private const string product_id_unlock_level        = "com.tormenex.bearsvsvampires.unlockfourslevel";

    /// <summary>
    /// Set only while a purchase is in flight; CallListener clears it after invoking, so each
    /// stored callback fires at most once.
    /// </summary>
    public  Action<bool, string>            purchase_processing;

    /// <summary>
    /// Holds the FLAG states; each FLAG value is the index passed to Tools.getB and Tools.set.
    /// </summary>
    private int flags_data = 0;

    enum FLAG
    {
        Initialized     = 0,
        BuyProcess      = 1,
        InitializeProcess = 2,
    }

    public IAPurchaser()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // The same ID is registered for both stores, so the product has one identifier on every
        // platform.
        builder.AddProduct(product_id_unlock_level, ProductType.NonConsumable, new IDs()
        {
            {product_id_unlock_level,   "AppleAppStore"},
            {product_id_unlock_level,   GooglePlay.Name},
        });	

        UnityPurchasing.Initialize(this, builder);
        // BuyUnlockLevels waits while this is set; the two initialization callbacks clear it.
        SetFlag(FLAG.InitializeProcess, true);
    }

    public static bool UnlockLevel
    {
        // Stored as an int under "iap_" plus the product ID; any nonzero value reads as unlocked,
        // and a missing key reads as locked.
        get { return PlayerPrefs.GetInt("iap_" + product_id_unlock_level, 0) == 0 ? false : true; }
        set { PlayerPrefs.SetInt("iap_" + product_id_unlock_level, value ? 1 : 0); }
    }

    private bool GetFlag(FLAG flag)
    {
        return Tools.getB(flags_data, (byte)flag);
    }

    private void SetFlag(FLAG flag, bool value)
    {
        Tools.set(ref flags_data, (byte)flag, value);
    }

    private void CallListener(bool success, string message)
    {
        if (purchase_processing != null)
        {
            purchase_processing.Invoke(success, message);
            purchase_processing = null;
        }
    }

    /// <summary>
    /// Must be started as a coroutine. The already-unlocked, timeout, unavailable and
    /// not-initialized cases call the listener directly; a started purchase reports through
    /// CallListener.
    /// </summary>
    public IEnumerator BuyUnlockLevels(Action<bool, string> purchase_processing_listener)
    {
        if(UnlockLevel)
        {
            Debug.Log("Level already ulocked...");
            purchase_processing_listener(true, "Levels already ulocked");
            yield break;
        }

        // A second call during a purchase exits without invoking its own listener.
        if (GetFlag(FLAG.BuyProcess))
        {
            Debug.Log("Buy process already is run");
            yield break;
        }

        SetFlag(FLAG.BuyProcess, true);

        if (GetFlag(FLAG.InitializeProcess))
        {
            Debug.Log("Initialize process is run, plese wait");

            float time = 0.0f;

            // Each pass adds 100 and waits 0.1 s, so the limit of 10000 is reached after 100
            // passes, about 10 seconds.
            while (GetFlag(FLAG.InitializeProcess))
            {
                time += 100;

                if (time < 10000)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                else
                {
                    Debug.Log("IAP initialization timeout");
                    purchase_processing_listener(false, "IAP initialization timeout");
                    SetFlag(FLAG.BuyProcess, false);
                    yield break;
                }
            }
        }

        if (GetFlag(FLAG.Initialized))
        {
            Debug.Log("Try to buy product...");

            var product = m_StoreController.products.WithID(product_id_unlock_level);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // Stored before InitiatePurchase so the store callbacks can report failures to
                // this caller.
                purchase_processing = purchase_processing_listener;

                m_StoreController.InitiatePurchase(product);

                while (GetFlag(FLAG.BuyProcess))
                {
                    yield return new WaitForSeconds(0.1f);
                }

                // Success is reported here rather than in ProcessPurchase; a DuplicateTransaction
                // failure also ends here, because OnPurchaseFailed sets UnlockLevel.
                if(UnlockLevel)
                {
                    CallListener(true, "Level unlocked.");
                }
            }
            else
            {
                Debug.Log(" Not purchasing product, either is not found or is not available for purchase");
                purchase_processing_listener(false, "Product not available for purchase");
                SetFlag(FLAG.BuyProcess, false);
            }
        }
        else
        {
            Debug.Log("Can't initialize IAP, please try later.");
            purchase_processing_listener(false, "Can't initialize IAP, please try later.");
            SetFlag(FLAG.BuyProcess, false);
        }
    }

    private void RestorePurchasesiOS()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if(GetFlag(FLAG.BuyProcess))
            {
                Debug.Log("RestorePurchasesiOS() FAIL. Buy Process is run");
                return;
            }

            if(!GetFlag(FLAG.Initialized))
            {
                Debug.Log("RestorePurchasesiOS() FAIL. Not initialized.");
                return;
            }

            // Cleared first, so the flag ends up true only if the restore triggers ProcessPurchase
            // for this product.
            UnlockLevel = false;

            Debug.Log("RestorePurchasesiOS() started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchasesiOS() continuing: " + result + ". If no further messages, no purchases available to restore. Try buy Product");
            });
        }
    }


    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        SetFlag(FLAG.InitializeProcess, false);
        SetFlag(FLAG.Initialized, true);

        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // On iPhone this restores earlier purchases right after initialization; on other platforms
        // the call does nothing.
        RestorePurchasesiOS();
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        SetFlag(FLAG.InitializeProcess, false);
        SetFlag(FLAG.Initialized, false);

        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("ProcessPurchase: definition.id["+args.purchasedProduct.definition.id+"] ");

        // Ordinal comparison, so the ID must match exactly, including case.
        if (String.Equals(args.purchasedProduct.definition.id, product_id_unlock_level, StringComparison.Ordinal))
        {
            UnlockLevel = true;
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        else
        {
            UnlockLevel = false;

            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));

            CallListener(false, "Unrecognized product.");
        }

        SetFlag(FLAG.BuyProcess, false);

        // Complete tells Unity IAP the purchase is finished, since ownership is already saved in
        // PlayerPrefs.
        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Treated as already owned; no listener call here, as the waiting coroutine reports
        // success once BuyProcess clears.
        if(failureReason == PurchaseFailureReason.DuplicateTransaction)
        {
            UnlockLevel = true;
        }
        else
        {
            CallListener(false, failureReason.ToString());
        }

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // Releases the polling loop in BuyUnlockLevels.
        SetFlag(FLAG.BuyProcess, false);
    }
}
