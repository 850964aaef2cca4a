/*
 * Splits deep-sky objects into two localized sections, with tomography objects first and all
 * others after. The dso sequence is deferred, so each section enumerates the DeepSpace list again.
 */
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
  public class DSOSearchTab : StarWalkSearchTab
  {
    public override IEnumerable<string> StoreIds
    {
      get
      {
        return (IEnumerable<string>) new string[1]
        {
          "SWStore.DSO"
        };
      }
    }

    public DSOSearchTab(StarWalkSearchProvider provider)
      : base(provider, "DSO", true)
    {
    }

    protected override bool LoadImpl()
    {
      base.LoadImpl();
      AddSection((string) null);

      var dso = SkyCore.objects.map[SkyObjectType.DeepSpace].Cast<DeepSpaceObject>();
      // Each call keeps the objects whose tomography test equals the flag: true keeps only
      // InfoType.Tomography, and false keeps the rest.
      AddDSOSection("SEARCH_SECTION_DSO_TOMOGRAPHY", dso, true);
      AddDSOSection("SEARCH_SECTION_DSO", dso, false);

      return true;
    }

    void AddDSOSection(string titleTag, IEnumerable<DeepSpaceObject> dso, bool isTomography)
    {
      var dsoArray = from x in dso
        where (x.infoType == DeepSpaceObject.InfoType.Tomography) == isTomography
        select x;
      AddItems(AddSection(Localization.Localize(titleTag)), dsoArray);
    }
  }
}
