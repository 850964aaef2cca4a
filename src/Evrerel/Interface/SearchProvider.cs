/*
 * Supplies the default answers a search view asks for: prefab resource paths, section and item
 * spacing, icons, click audio and the combined list of items. It owns a list of tabs and one
 * SearchResultsTab that is built with this provider and calls FilterItems whenever its query
 * changes. Items loads every tab before flattening them, then appends items an external source has
 * found. Most members are virtual defaults, and FilterItems here only clears the result list, so a
 * subclass must override it for any results to appear.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
  public class SearchProvider : ISearchProvider
  {
    public SearchResultsTab SearchResults { get; private set; }

    protected List<SearchTab> Tabs { get; set; }

    public SearchProvider()
    {
      this.Tabs = new List<SearchTab>();
      // The results tab gets this provider so its UpdateResults can call FilterItems; it is not
      // added to Tabs here.
      this.SearchResults = new SearchResultsTab(this);
    }

    public virtual bool SelectItem(SearchItem item)
    {
      // Selection succeeds only for accessible items, and the caller decides what a false result
      // means.
      return item.isAccessible;
    }

    public bool ShouldOpenGroup(SearchItem item)
    {
      // An item opens as a group, rather than being selected, only when it cannot be selected
      // itself and has children.
      return !item.isSelectable && item.HasChildren;
    }

    public virtual SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
    {
      return SearchColorTags.Empty;
    }

    public virtual string GetItemPrefabPath(int tabIndex, int section, int index)
    {
      return "Prefabs/Interface/ListItem";
    }

    public string GetItemCacheId(int tabIndex, int section, int index)
    {
      // The cache id is the prefab path, so items built from the same prefab share an id, and an
      // override of GetItemPrefabPath changes both values.
      return this.GetItemPrefabPath(tabIndex, section, index);
    }

    public string GetItemIconPrefabPath(int tabIndex, int section, int index)
    {
      return "Prefabs/Interface/Search/Icon";
    }

    public virtual Control GetCustomIcon(SearchItem searchItem)
    {
      // Only the find-more item gets a spinner, and only while the external source is still
      // searching; every other item returns null. Each call instantiates a new WaitWheel object.
      if (searchItem == this.SearchResults.FindMoreItem && this.SearchResults.ExternalSearchSource != null && this.SearchResults.ExternalSearchSource.IsSearching)
      {
        GameObject gameObject = Resources.Load<GameObject>("Prefabs/Interface/WaitWheel");
        return Object.Instantiate<GameObject>(gameObject).GetComponent<Control>();
      }
      return null;
    }

    public string GetItemGroupControlPrefabPath(int tabIndex, int section, int index)
    {
      return "Prefabs/Interface/ListItemDetails";
    }

    public virtual ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
    {
      return ListItemDetails.ItemDetailsType.None;
    }

    public float GetSectionSpace(SearchSection searchSection, SearchTab searchTab)
    {
      // Untitled sections get no header space and titled ones get 20. AddSection turns a null name
      // into an empty title, so sections created with null fall into the zero case.
      return string.IsNullOrEmpty(searchSection.Title) ? 0.0f : 20f;
    }

    public virtual float GetItemSpace(SearchItem searchItem, SearchTab searchTab)
    {
      return 48f;
    }

    public string PanelShadowPrefabPath
    {
      get
      {
        return "Prefabs/Interface/PanelShadow";
      }
    }

    public string SectionHeaderPrefabPath
    {
      get
      {
        return "Prefabs/Interface/Header";
      }
    }

    public int NumTabs
    {
      get
      {
        return this.Tabs.Count;
      }
    }

    public SearchTab GetTab(int tabIndex)
    {
      return this.Tabs[tabIndex];
    }

    public virtual IEnumerable<SearchItem> Items
    {
      get
      {
        // Tabs are loaded first so lazily filled tabs contribute their items; a tab that has
        // already loaded returns at once.
        foreach (SearchTab tab in this.Tabs)
          tab.Load();
        return this.Tabs.SelectMany<SearchTab, SearchItem>((System.Func<SearchTab, IEnumerable<SearchItem>>)(tab => (IEnumerable<SearchItem>) tab.Items)).Concat<SearchItem>((IEnumerable<SearchItem>) this.SearchResults.PreviousExternalResults);
      }
    }

    public virtual bool GetPlayClickOnItemAudio(int tabIndex, int section, int index)
    {
      return true;
    }

    public virtual bool GetPlayClickOnGroupAudio(int tabIndex, int section, int index)
    {
      return true;
    }

    public virtual void AddToSearchableItems(SearchItem item)
    {
    }

    public virtual void FilterItems(string filterString, ref List<SearchItem> result)
    {
      // The default finds nothing: the caller's list is cleared and left empty.
      result.Clear();
    }
  }
}
