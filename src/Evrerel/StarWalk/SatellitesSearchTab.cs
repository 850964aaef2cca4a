/*
 * Builds the satellites tab. The first priority category appears as a titled section of satellites
 * sorted by descending id. Every other category becomes a group item under its collection
 * section's heading; each group opens a SatellitesCategorySearchTab that loads the category on
 * demand and is registered with the provider as searchable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
  public class SatellitesSearchTab : StarWalkSearchTab
  {
    public override IEnumerable<string> StoreIds
    {
      get
      {
        return (IEnumerable<string>) new string[1]
        {
          "SWStore.Satellites"
        };
      }
    }

    public SatellitesSearchTab(StarWalkSearchProvider provider)
      : base(provider, "SATELLITES", true)
    {
    }

    protected override bool LoadImpl()
    {
      base.LoadImpl();
      string category = SatellitesCollection.priorityCategories[0];
      // The category is loaded here because its satellites are read right after; if it is not
      // found, its section is skipped.
      SatellitesCollection.LoadCategory(category, false, false);
      SatellitesCategory cat = SatellitesCollection.FindCategory(category);
      if (cat != null)
        this.AddItems<Satellite>(this.AddSection(cat.Title), Enumerable.OrderBy<Satellite, int>((IEnumerable<Satellite>) cat.satellites, (Func<Satellite, int>) (x =>-x.id)));
      foreach (SatellitesSection section in SatellitesCollection.sections)
      {
        SearchSection sectionASNC = this.AddSection(Localization.Localize(section.name, "name"));
        foreach (SatellitesCategory category1 in section.categories)
        {
          // The priority category is skipped here because it already has its own section above.
          if (!(category1.name == category))
          {
            SearchObjectGroup searchObjectGroup = new SearchObjectGroup(category1.localizedName, SkyObjectType.Satellite);
            StarWalkSearchItem catItem = new StarWalkSearchItem((SkyObject) searchObjectGroup, true, false, true);
            this.Provider.AddToSearchableItems((SearchItem) catItem);
            sectionASNC.AddItem((SearchItem) catItem);
            // The child tab uses the group's display name as its title and the group's name as the
            // category to load, with this tab as parent.
            catItem.AddChildren((SearchTab) new SatellitesCategorySearchTab(this.Provider, catItem.displayName, catItem.name), (SearchTab) this);
          }
        }
      }
      return true;
    }
  }
}
