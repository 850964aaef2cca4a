/*
 * Holds what the search tab shows: one section of local matches and a trailing section for a
 * find-more, no-more or nothing-found row. Setting SearchText stops any running external search
 * and refilters through the provider. FindMore starts an external search, and its Found event
 * feeds OnFoundExternal, which appends new items and records them so the provider's Items includes
 * them later. Every update raises Loaded so the view can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
  public class SearchResultsTab : SearchTab
  {
    private IExternalSearchSource _externalSearchSource;
    private string _searchText;
    private List<SearchItem> _results;
    private SearchSection _resultsSection;
    private SearchSection _findMoreSection;
    private ISearchProvider _searchProvider;
    private HashSet<SearchItem> _previousExternalResults;

    public IExternalSearchSource ExternalSearchSource
    {
      get
      {
        return this._externalSearchSource;
      }
      set
      {
        // The handler is detached from the old source before the swap, so a replaced source no
        // longer pushes results into this tab.
        if (this.ExternalSearchSource != null)
          this.ExternalSearchSource.Found -= new Action<IEnumerable<SearchItem>>(this.OnFoundExternal);
        this._externalSearchSource = value;
        if (this.ExternalSearchSource == null)
          return;
        this.ExternalSearchSource.Found += new Action<IEnumerable<SearchItem>>(this.OnFoundExternal);
      }
    }

    public SearchItem FindMoreItem { get; set; }

    public SearchItem NoMoreItem { get; set; }

    public SearchItem NothingFoundItem { get; set; }

    public string SearchText
    {
      get
      {
        return this._searchText;
      }
      set
      {
        // Text equal to the current value is ignored, so repeated assignments do not restart
        // filtering.
        if (!(value != this.SearchText))
          return;
        if (this.ExternalSearchSource != null)
          this.ExternalSearchSource.StopSearching();
        // The new text is passed in before the field is stored, so the no-argument overload would
        // still see the old value during this call.
        this.UpdateResults(value);
        this._searchText = value;
      }
    }

    public IEnumerable<SearchItem> PreviousExternalResults
    {
      get
      {
        return (IEnumerable<SearchItem>) this._previousExternalResults;
      }
    }

    public SearchResultsTab(ISearchProvider searchProvider)
      : base("SEARCH", true)
    {
      this._results = new List<SearchItem>();
      this._searchProvider = searchProvider;
      // Two untitled sections in fixed order: the matches first, then the single find-more row
      // below them.
      this._resultsSection = this.AddSection((string) null);
      this._findMoreSection = this.AddSection((string) null);
      this._previousExternalResults = new HashSet<SearchItem>();
    }

    public void FindMore()
    {
      // Does nothing without a source or before any text has been set, since SearchText starts as
      // null.
      if (this.ExternalSearchSource == null || this.SearchText == null)
        return;
      Debug.LogFormat("Searching for {0}", (object) this.SearchText);
      this.ExternalSearchSource.StartSearching(this.SearchText);
    }

    public void UpdateResults()
    {
      if (this.SearchText == null)
        return;
      this.UpdateResults(this.SearchText);
    }

    public void UpdateResults(string str)
    {
      this._searchProvider.FilterItems(str, ref this._results);
      this._resultsSection.Clear();
      this._resultsSection.AddItems<SearchItem>((IEnumerable<SearchItem>) this._results);
      this._findMoreSection.Clear();
      // The find-more row wins whenever an external source exists. Without one, an empty result
      // shows the nothing-found row, and otherwise the find-more row if it is set. For example,
      // zero matches with no source gives NothingFoundItem.
      if (this.ExternalSearchSource != null && this.FindMoreItem != null)
        this._findMoreSection.AddItem(this.FindMoreItem);
      else if (this._results.Count == 0 && this.NothingFoundItem != null)
        this._findMoreSection.AddItem(this.NothingFoundItem);
      else if (this.FindMoreItem != null)
        this._findMoreSection.AddItem(this.FindMoreItem);
      this.OnLoaded();
    }

    private void OnFoundExternal(IEnumerable<SearchItem> results)
    {
      this._findMoreSection.Clear();
      bool flag = false;
      if (results != null && results.Any<SearchItem>())
      {
        foreach (SearchItem searchItem in results)
        {
          // Items already in the list are skipped, so an item that was matched locally or returned
          // twice is not added again.
          if (!this._results.Contains(searchItem))
          {
            this._results.Add(searchItem);
            this._resultsSection.AddItem(searchItem);
            this._previousExternalResults.Add(searchItem);
            SearchIndex.Instance.AddItem(searchItem);
            flag = true;
          }
        }
      }
      // If nothing new arrived, including null or empty results, the row becomes NoMoreItem;
      // otherwise FindMoreItem stays so another round can be started.
      this._findMoreSection.AddItem(flag ? this.FindMoreItem : this.NoMoreItem);
      this.OnLoaded();
    }
  }
}
