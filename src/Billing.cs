/*
 * Routes in-app purchase calls from game code to a billing backend and relays results back as C#
 * events. A shared instance, created on first access, builds a GooglePlayBilling backend in its
 * constructor and forwards calls such as purchaseItem or restoreItems to it. The public On*
 * methods raise the matching event. Platform-specific calls test the backend's concrete type first
 * and do nothing when it does not match.
 */
using UnityEngine;

public class Billing
{
	public delegate void BillingItemUpdated(string itemID, string price, double priceValue);
	public delegate void BillingPurchaseResult(string itemID, PurchaseResult resultCode);
	public delegate void BillingRestoredItems(string[] itemIDs);
	
    private IBillingPlatform impl;
    private static Billing _instance;

    /// <summary>
    /// Values are explicit and skip some integers, so a result code cast from a number is a named
    /// member only for 0-3, 7, 8 and 10.
    /// </summary>
    public enum PurchaseResult
    {
		Purchased = 0,
		UserCancelled = 1, 
		Error = 2,
		BillingUnavailable = 3,
		Owned = 7,
		NotOwned = 8,
		AnotherSubActive = 10
    }
    
    /// <summary>
    /// Backing delegates for the three events; each stays null until a handler is added.
    /// </summary>
    BillingItemUpdated billingItemUpdatedHandler;
    BillingPurchaseResult purchaseResultHandler;
	BillingRestoredItems restoredItemsHandler;

    public Billing()
    {
        impl = new GooglePlayBilling();
    }

    /// <summary>
    /// Synchronized accessors lock on this Billing instance, so concurrent handler adds and removes
    /// are serialized.
    /// </summary>
    public event BillingItemUpdated onBillingItemUpdated
	{
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add { billingItemUpdatedHandler += value; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove { billingItemUpdatedHandler -= value; }
    }
    
    public event BillingPurchaseResult onPurchaseResult
	{
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    	add { purchaseResultHandler += value; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    	remove { purchaseResultHandler -= value; }
    }
    
    public event BillingRestoredItems onRestoredItems
	{
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    	add { restoredItemsHandler += value; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    	remove { restoredItemsHandler -= value; }
    }

    /// <summary>
    /// Raises onBillingItemUpdated; with no subscribers only the log line runs. The next two
    /// methods follow the same pattern without logging.
    /// </summary>
    public void OnDetailsUpdated(string itemID, string price, double priceValue)
    {
		Debug.Log("Billing OnDetailsUpdated " + itemID + " " + price);
        if (billingItemUpdatedHandler != null)
            billingItemUpdatedHandler(itemID, price, priceValue);
    }

    public void OnPurchaseItem(string itemID, PurchaseResult resultCode)
    {
        if (purchaseResultHandler != null)
            purchaseResultHandler(itemID, resultCode);
    }

    public void OnRestoreItems(string[] itemIDs)
    {
        if (restoredItemsHandler != null)
            restoredItemsHandler(itemIDs);
    }

    public void getItemDetail(string itemID)
    {
        impl.getItemDetail(itemID);
    }

    /// <summary>
    /// Only the Google Play backend provides subscription details; with any other backend this call
    /// does nothing.
    /// </summary>
    public void getSubscriptionDetail(string itemID)
    {
        if (impl is GooglePlayBilling)
            (impl as GooglePlayBilling).getSubscriptionDetail(itemID);
    }

    public void purchaseItem(string itemID)
    {
        impl.purchaseItem(itemID);
    }

    /// <summary>
    /// Both type checks run, so a backend matching neither receives no request, and nothing here
    /// raises onPurchaseResult.
    /// </summary>
    public void purchaseSubscription(string itemID)
    {
        if (impl is GooglePlayBilling)
            (impl as GooglePlayBilling).purchaseSubscription(itemID);
        if (impl is UnityEditorTestBilling)
            (impl as UnityEditorTestBilling).purchaseSubscription(itemID);
    }

    public void restoreItems()
    {
        impl.restoreItems();
    }

    /// <summary>
    /// Created on first read and returned unchanged by every later read.
    /// </summary>
    public static Billing Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Billing();
            }
            return _instance;
        }
    }

    public void InitGoogle(string publicKey)
    {
        if (impl is GooglePlayBilling)
            (impl as GooglePlayBilling).Init(publicKey);
    }

    public void MarkItemsConsumable(string itemIDs)
    {
        if (impl is GooglePlayBilling)
            (impl as GooglePlayBilling).setItemsConsumable(itemIDs);
    }

    /// <summary>
    /// Other backends get an empty array rather than null, so callers can iterate the result
    /// directly.
    /// </summary>
    public string[] GetRenewableItems()
    {
        if (impl is GooglePlayBilling)
            return (impl as GooglePlayBilling).getRenewableItems();

        return new string[0] { };
    }
}
