/*
 * Declares what a tabbed search view needs. It exposes tabs, all items and a results tab. It
 * supplies prefab paths, spacing, colour tags, detail types and click-audio flags for each entry.
 * It also adds items to the searchable set and filters them by text.
 */
using System.Collections.Generic;

namespace Evrerel.Interface
{
  public interface ISearchProvider
  {
    int NumTabs { get; }

    SearchTab GetTab(int tabIndex);

    bool SelectItem(SearchItem item);
    bool ShouldOpenGroup(SearchItem item);

    string PanelShadowPrefabPath { get; }
    string SectionHeaderPrefabPath { get; }

    SearchResultsTab SearchResults { get; }

    IEnumerable<SearchItem> Items { get; }

    SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab);

    /// <summary>
    /// These lookups find an entry by tab index, section and index. GetColorTags,
    /// GetItemDetailType, GetSectionSpace and GetItemSpace take a SearchItem or SearchSection
    /// together with its SearchTab instead.
    /// </summary>
    string GetItemCacheId(int tabIndex, int section, int index);
    string GetItemPrefabPath(int tabIndex, int section, int index);
    string GetItemGroupControlPrefabPath(int tabIndex, int section, int index);
    ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchEntry, SearchTab tab);
    string GetItemIconPrefabPath(int tabIndex, int section, int index);
    Control GetCustomIcon(SearchItem searchItem);
    float GetSectionSpace(SearchSection section, SearchTab tab);
    float GetItemSpace(SearchItem searchItem, SearchTab tab);
    bool GetPlayClickOnItemAudio(int tabIndex, int section, int index);
    bool GetPlayClickOnGroupAudio(int tabIndex, int section, int index);

    void AddToSearchableItems(SearchItem searchItem);
    /// <summary>
    /// The result list is passed by ref, so an implementation may fill the list it receives or
    /// replace the caller's variable with a new list.
    /// </summary>
    void FilterItems(string filterString, ref List<SearchItem> result);
  }
}
