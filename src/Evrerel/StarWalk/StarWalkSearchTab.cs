/*
 * Base class for StarWalk tabs that keeps a first section for store offers. The constructor
 * subscribes to state changes of each store entry in StoreIds and to offer and unlock changes.
 * Each of these events rebuilds StoreSection: it is cleared, a limited-time-offer item is added
 * when active, one unlock item is added per store id not yet owned, and Loaded is raised. LoadImpl
 * runs the same rebuild, and AddItems wraps sky objects into items through the provider.
 */
using System;
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
  public class StarWalkSearchTab : SearchTab
  {
    public virtual bool NeedToLoadStoreItems
    {
      get
      {
        return true;
      }
    }

    public virtual IEnumerable<string> StoreIds
    {
      get
      {
        yield break;
      }
    }

    public StarWalkSearchProvider Provider { get; private set; }

    public SearchSection StoreSection { get; private set; }

    public StarWalkSearchTab(StarWalkSearchProvider provider, string title, bool isSearchable = false)
      : base(title, isSearchable)
    {
      this.Provider = provider;
      this.StoreSection = this.AddSection((string) null);
      // StoreIds is virtual and read in the base constructor, so an override must not rely on
      // state set in the subclass constructor. Ids that have no store entry get no subscription.
      using (IEnumerator<string> enumerator = this.StoreIds.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          StoreEntry syncStoreEntryByInAppId = StoreProvider.Instance.GetStoreEntryByInAppID(enumerator.Current);
          if (syncStoreEntryByInAppId != null)
            syncStoreEntryByInAppId.StateChanged += new Action<StoreEntry>(this.HandleStateChanged);
        }
      }
      LimitedTimeOfferEngine.Instance.OfferActiveChanged += new Action(this.ResetStoreItems);
      AccountManager.Instance.UnlockStateChanged += new Action(this.ResetStoreItems);
    }

    protected override bool LoadImpl()
    {
      this.ResetStoreItems();
      return true;
    }

    protected void AddItems<T>(SearchSection section, IEnumerable<T> skyObjects) where T : SkyObject
    {
      section.AddItems<SearchItem>((IEnumerable<SearchItem>) this.Provider.GetOrCreateItems<T>(skyObjects));
    }

    private void AddStoreItemIfNeeded(string storeId)
    {
      bool flag = StoreProvider.Instance.ItemBought(storeId);
      // Constellations count as owned when Unlocker reports them unlocked, even without a
      // purchase.
      if (storeId == "SWStore.Constellations" && Evrerel.Sky.Unlocker.ConstellationsUnlocked())
        flag = true;
      // Nothing is added when the item is owned or the tab opts out through NeedToLoadStoreItems.
      if (flag || !this.NeedToLoadStoreItems)
        return;
      string key = StoreStrings.UnlockString(storeId);
      this.StoreSection.AddItem((SearchItem) this.Provider.CreateFakeSearchItem(key, Localization.Localize(key, "store"), Localization.Localize(storeId + "_info", "store")));
    }

    private void LoadStoreItems()
    {
      using (IEnumerator<string> enumerator = this.StoreIds.GetEnumerator())
      {
        while (enumerator.MoveNext())
          this.AddStoreItemIfNeeded(enumerator.Current);
      }
    }

    private void LoadLimitedTimeOfferItem()
    {
      // Needs both an active offer and permission to show it in the SEARCH element.
      if (!LimitedTimeOfferEngine.Instance.IsOfferActive || !LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
        return;
      string key = StoreStrings.UnlockString("SWStore.UnlockAndSkypackSale");
      this.StoreSection.AddItem((SearchItem) this.Provider.CreateFakeSearchItem(key, Localization.Localize("LTO_TITLE"), (string) null));
    }

    private void HandleStateChanged(StoreEntry storeEntry)
    {
      // The None state is ignored, and any other state rebuilds the store items.
      if (storeEntry.State == StoreEntry.StoreEntryState.None)
        return;
      this.ResetStoreItems();
    }

    private void ResetStoreItems()
    {
      this.StoreSection.Clear();
      // The offer item comes first, then the unlock items in StoreIds order.
      this.LoadLimitedTimeOfferItem();
      this.LoadStoreItems();
      this.OnLoaded();
    }
  }
}
