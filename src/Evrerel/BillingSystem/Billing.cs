/*
 * Billing is a lazily created singleton that passes item detail, purchase and restore requests to
 * an IBillingPlatform backend; the constructor always picks GooglePlayBilling. Calls that only
 * some backends support first check the backend's type and do nothing on any other. Results come
 * back through OnDetailsUpdated, OnPurchaseItem and OnRestoreItems, which raise the matching
 * events to whatever code has subscribed.
 */
using UnityEngine;

using Evrerel.BillingSystem;

namespace Evrerel.BillingSystem
{
  public class Billing
  {
  	private IBillingPlatform impl;
    
    public delegate void BillingItemUpdatedEventHandler(string itemID, string price, double priceValue);
    public event BillingItemUpdatedEventHandler BillingItemUpdated;
    
    public delegate void BillingPurchaseResultEventHandler(string itemID, PurchaseResult resultCode);
    public event BillingPurchaseResultEventHandler BillingPurchaseResult;
    
    public delegate void BillingRestoredItemsEventHandler(string[] itemIDs);
    public event BillingRestoredItemsEventHandler BillingRestoredItems;
    
    /// <summary>
    /// The first four values are 0 to 3; the gaps before Owned, NotOwned and AnotherSubActive come
    /// from their explicit values.
    /// </summary>
    public enum PurchaseResult
    {
    	Purchased,
    	UserCancelled,
    	Error,
    	BillingUnavailable,
    	
    	Owned = 7,
    	NotOwned = 8,
    	
    	//subscription billing related result
    	AnotherSubActive = 10,

    	/// <summary>
    	/// Success is an alias with the same value (0) as Purchased, so testing a result against
    	/// either one gives the same answer.
    	/// </summary>
    	Success = Purchased,
    }
    
    /// <summary>
    /// Each On* callback raises its event only when it has at least one subscriber, so a result
    /// that arrives while nobody is listening is dropped.
    /// </summary>
    public void OnDetailsUpdated(string itemID,string price,double priceValue)
    {
    	if (BillingItemUpdated != null)
    		BillingItemUpdated(itemID,price,priceValue);
    }
    
    public void OnPurchaseItem(string itemID,PurchaseResult resultCode)
    {
    	if (BillingPurchaseResult != null)
    		BillingPurchaseResult(itemID,resultCode);
    }
    
    public void OnRestoreItems(string[] itemIDs)
    {
    	if (BillingRestoredItems != null)
    		BillingRestoredItems(itemIDs);
    }
    
    public void GetItemDetail(string itemID)
    {
    	impl.GetItemDetail(itemID);
    }
    
    public void PurchaseItem(string itemID)
    {
    	impl.PurchaseItem(itemID);
    }
    
    public void GetSubscriptionDetail(string itemID)
    {
    	if (impl is GooglePlayBilling)
    		(impl as GooglePlayBilling).GetSubscriptionDetail(itemID);
    }
    
    public void PurchaseSubscription(string itemID)
    {
    	// Only GooglePlayBilling and UnityEditorTestBilling accept subscription purchases; with
    	// any other backend the call does nothing.
    	if (impl is GooglePlayBilling)
    		(impl as GooglePlayBilling).PurchaseSubscription(itemID);
    	if (impl is UnityEditorTestBilling)
    		(impl as UnityEditorTestBilling).PurchaseSubscription(itemID);
    }
    
    public void RestoreItems()
    {
    	impl.RestoreItems();
    }
    
    public Billing()
    {
    	impl = new GooglePlayBilling();
    }
    
    static Billing _instance;
    /// <summary>
    /// Created on first access; every later access returns that same instance and its
    /// GooglePlayBilling backend.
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
    		(impl as GooglePlayBilling).SetItemsConsumable(itemIDs);
    }
    
    public string[] GetRenewableItems()
    {
    	if (impl is GooglePlayBilling)
    		return (impl as GooglePlayBilling).GetRenewableItems();
    	// Returns an empty array rather than null when the backend is not GooglePlayBilling, so
    	// callers can loop over the result without a null check.
    	return new string[0];
    }
    
    public void RestoreReceipt()
    {
    }
    
  }
}
