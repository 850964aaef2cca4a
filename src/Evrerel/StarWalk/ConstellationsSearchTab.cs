/*
 * Lists every constellation and gives each one an untitled child tab. That tab holds the deep-sky
 * objects, stars and meteor showers whose constellation field names the constellation. LoadImpl
 * builds the constellation items and a map from name to child section, and LoadChildren fills
 * those sections. When solar objects update, Reload empties the child sections, refills them,
 * refreshes the search results and raises Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
  public class ConstellationsSearchTab : StarWalkSearchTab
  {
    private SearchSection _section;
    private Dictionary<string, SearchSection> _nameToSection;

    public override bool NeedToLoadStoreItems
    {
      get
      {
        return true;
      }
    }

    public override IEnumerable<string> StoreIds
    {
      get
      {
        return (IEnumerable<string>) new string[1]
        {
          "SWStore.Constellations"
        };
      }
    }

    public ConstellationsSearchTab(StarWalkSearchProvider provider)
      : base(provider, "CONSTELLATIONS", true)
    {
      this._section = this.AddSection((string) null);
      this._nameToSection = new Dictionary<string, SearchSection>();
      // A Reload that runs before LoadImpl finds the map empty and adds no children.
      SkyCore.objects.SolarObjectsUpdate += new Action<object>(this.Reload);
    }

    protected override bool LoadImpl()
    {
      base.LoadImpl();
      List<SearchItem> list = this.Provider.GetOrCreateItems<SkyObject>(SkyCore.objects.map[SkyObjectType.Constellation]).ToList<SearchItem>();
      // Keyed by item name, and ToDictionary throws on duplicate names. Each value is the single
      // untitled section of a new child tab, which takes the item's display name and is attached
      // to the item with this tab as parent.
      this._nameToSection = Enumerable.ToDictionary<SearchItem, string, SearchSection>((IEnumerable<SearchItem>) list, (Func<SearchItem, string>) (x => x.name), (Func<SearchItem, SearchSection>) (x => x.AddChildren(new SearchTab(x.displayName, false), (SearchTab) this).AddSection((string) null)));
      this._section.AddItems<SearchItem>((IEnumerable<SearchItem>) list);
      this.LoadChildren();
      return true;
    }

    private void LoadChildren()
    {
      this.AddChildrenOfType(SkyObjectType.DeepSpace, (Func<SkyObject, string>) (x => ((DeepSpaceObject) x).constellation));
      this.AddChildrenOfType(SkyObjectType.Star, (Func<SkyObject, string>) (x => ((Star) x).constellation));
      this.AddChildrenOfType(SkyObjectType.MeteorShower, (Func<SkyObject, string>) (x => ((Meteor) x).constellation));
    }

    private void Reload(object sender)
    {
      using (Dictionary<string, SearchSection>.Enumerator enumerator = this._nameToSection.GetEnumerator())
      {
        // Only the child sections are emptied; the constellation items in _section stay.
        while (enumerator.MoveNext())
          enumerator.Current.Value.Clear();
      }
      this.LoadChildren();
      this.Provider.SearchResults.UpdateResults();
      this.OnLoaded();
    }

    private void AddChildrenOfType(SkyObjectType type, Func<SkyObject, string > nameSelector)
    {
      foreach (SkyObject skyObject in SkyCore.objects.map[type])
      {
        string key = nameSelector(skyObject);
        SearchSection searchSection;
        // Objects with no constellation, or with a name that matches no constellation item, are
        // skipped.
        if (!string.IsNullOrEmpty(key) && this._nameToSection.TryGetValue(key, out searchSection))
          searchSection.AddItem(this.Provider.GetOrCreateItem(skyObject));
      }
    }
  }
}
