/*
 * Declares void store calls: item detail and purchase by item ID string, and a restore call that
 * takes no arguments.
 */
namespace Evrerel.BillingSystem
{
  public interface IBillingPlatform
  {
    void GetItemDetail(string itemID);
    void PurchaseItem(string itemID);
    void RestoreItems();
  }
}
