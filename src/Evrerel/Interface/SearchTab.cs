/*
 * Base class for a search tab: a title and a list of sections that are loaded lazily. Load runs
 * LoadImpl until it reports success. Setting HasLoaded to a new value raises Loaded, and
 * subclasses call OnLoaded directly when content changes without a state change. Reset clears the
 * sections, drops the flag and loads again, so LoadImpl must rebuild every section the tab needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrerel.Interface
{
  public class SearchTab
  {
    private bool _hasLoaded;
    private List<SearchSection> _sections;

    public string Title { get; private set; }

    public bool IsSearchable { get; private set; }

    public SearchTab Parent { get; set; }

    public bool HasLoaded
    {
      get
      {
        return this._hasLoaded;
      }
      protected set
      {
        // Only a real change raises Loaded; assigning the current value does nothing.
        if (this._hasLoaded == value)
          return;
        this._hasLoaded = value;
        this.OnLoaded();
      }
    }

    public event Action Loaded;

    public bool IsRoot
    {
      get
      {
        return this.Parent == null;
      }
    }

    public int currentSortingMode;

    public int NumSections
    {
      get
      {
        return this._sections.Count;
      }
    }

    public IEnumerable<SearchItem> Items
    {
      get
      {
          // Goes through each section's Items, so child items are included in the flattened list.
          return this._sections.SelectMany<SearchSection, SearchItem>((Func<SearchSection, IEnumerable<SearchItem>>)(section => section.Items));
      }
    }

    public SearchSection this[int index]
    {
      get
      {
        return this._sections[index];
      }
    }

    public SearchTab(string title, bool isSearchable = false)
    {
      this.Title = title;
      this.IsSearchable = isSearchable;
      this._sections = new List<SearchSection>();
    }

    public SearchSection AddSection(string name = null)
    {
      // Null names become empty strings, which GetSectionSpace treats as a section with no header.
      SearchSection searchSection = new SearchSection(name ?? string.Empty);
      this._sections.Add(searchSection);
      return searchSection;
    }

    public void Clear()
    {
      this._sections.Clear();
    }

    /**
     * Заново загружает контент вкладки
     */
    public void Reset()
    {
      this.Clear();
      this.HasLoaded = false;
      this.Load();
    }

    public void Load()
    {
      if (this.HasLoaded)
        return;
      // When LoadImpl returns false, HasLoaded stays false and the next Load calls LoadImpl again.
      // Asynchronous tabs return false here and set HasLoaded themselves later.
      this.HasLoaded = this.LoadImpl();
    }

    protected void OnLoaded()
    {
      if (this.Loaded == null)
        return;
      this.Loaded();
    }

    protected virtual bool LoadImpl()
    {
      // By default there is nothing to add and loading succeeds at once.
      return true;
    }

    public virtual IEnumerable<string> SortingTypes
    {
      get
      {
        return null;
      }
    }
  }
}
