/*
 * Keeps an ordered list of top-level items under a title. NumItems and the indexer count and
 * address only those top-level items, while Items flattens each one together with its children
 * through ThisAndChildren. The enumerated count can therefore exceed NumItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrerel.Interface
{
  public class SearchSection
  {
    private List<SearchItem> _items;

    public string Title { get; private set; }

    public int NumItems
    {
      get
      {
        return this._items.Count;
      }
    }

    public IEnumerable<SearchItem> Items
    {
      get
      {
        return Enumerable.SelectMany<SearchItem, SearchItem>((IEnumerable<SearchItem>) this._items, (Func<SearchItem, IEnumerable<SearchItem>>) (item => item.ThisAndChildren));
      }
    }

    public SearchItem this[int index]
    {
      get
      {
        return this._items[index];
      }
    }

    public SearchSection(string title)
    {
      this.Title = title;
      this._items = new List<SearchItem>();
    }

    public void AddItem(SearchItem item)
    {
      this._items.Add(item);
    }

    /// <summary>
    /// Items are added in enumeration order, and the sequence is enumerated exactly once.
    /// </summary>
    public void AddItems<T>(IEnumerable<T> items) where T : SearchItem
    {
      using (IEnumerator<T> enumerator = items.GetEnumerator())
      {
        while (enumerator.MoveNext())
          this.AddItem((SearchItem) enumerator.Current);
      }
    }

    public void Clear()
    {
      this._items.Clear();
    }
  }
}
