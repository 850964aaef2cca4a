/*
 * Adapts SatellitesCollection to the external search interface. StartSearching queues a FindMore
 * task with Dispatcher, and Complete converts the returned satellites into search items through
 * the provider before raising Found. A null collection is forwarded as null, which the results tab
 * shows as its no-more row.
 */
using System;
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
  public class SatellitesSearchSource : IExternalSearchSource
  {
    public StarWalkSearchProvider Provider { get; private set; }

    public bool IsSearching
    {
      get
      {
        return SatellitesCollection.IsSearching();
      }
    }

    public SatellitesSearchSource(StarWalkSearchProvider provider)
    {
      this.Provider = provider;
    }

    public void StartSearching(string searchText)
    {
      Dispatcher.Add(SatellitesCollection.FindMore(searchText, new Action<ICollection<Satellite>>(this.Complete)));
    }

    public void StopSearching()
    {
      SatellitesCollection.CancelSearch();
    }

    public event Action<IEnumerable<SearchItem>> Found;

    private void Complete(ICollection<Satellite> satellites)
    {
      // With no subscribers the results are dropped.
      if (this.Found == null)
        return;
      if (satellites != null)
        this.Found(this.Provider.GetOrCreateItems<Satellite>(satellites));
      else
        this.Found((IEnumerable<SearchItem>) null);
    }
  }
}
