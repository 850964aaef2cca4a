/*
 * Shows one satellite category on demand. LoadImpl asks SatellitesCollection to load the category
 * and returns false, which leaves the tab unloaded. When RefreshNeeded reports this category, the
 * handler unsubscribes, adds the category's satellites in a new section and sets HasLoaded, which
 * raises Loaded.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
  public class SatellitesCategorySearchTab : StarWalkSearchTab
  {
    public string CategoryName { get; private set; }

    public SatellitesCategorySearchTab(StarWalkSearchProvider provider, string title, string categoryName)
      : base(provider, title)
    {
      this.CategoryName = categoryName;
    }

    protected override bool LoadImpl()
    {
      SatellitesCollection.RefreshNeeded += new SatellitesCollection.EventCategoryResultHandler(this.HandleSatellitesRefreshed);
      SatellitesCollection.LoadCategory(this.CategoryName, true, true);
      // Returning false keeps HasLoaded unset, so each Load before the event arrives subscribes
      // again and requests the category again.
      return false;
    }

    private void HandleSatellitesRefreshed(string categoryName, bool result)
    {
      // Events for other categories are ignored, and the subscription stays in place.
      if (!(categoryName == this.CategoryName))
        return;
      SatellitesCollection.RefreshNeeded -= new SatellitesCollection.EventCategoryResultHandler(this.HandleSatellitesRefreshed);
      SatellitesCategory satellitesCategory = SatellitesCollection.FindCategory(categoryName);
      if (satellitesCategory != null)
        this.AddSatellites(satellitesCategory.satellites);
      // Set even when the category is not found, so the tab stops waiting and shows an empty
      // section.
      this.HasLoaded = true;
    }

    private void AddSatellites(ICollection<Satellite> satellites)
    {
      SearchSection section = this.AddSection((string) null);
      if (satellites == null)
        return;
      this.AddItems<Satellite>(section, (IEnumerable<Satellite>) satellites);
    }
  }
}
