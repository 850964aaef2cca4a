/*
 * Search-list entry for comets, with a fixed type identifier and an icon loaded from Resources.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
  public class CometSolarObject:SmallSolarObject
  {
    public CometSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject)
     : base(elliptical, baseObject)
    {
    }


    public override string TypeIdentifier
    {
      get { return "Comets"; }
    }

    public override Texture Icon
    {
      get
      {
        // Picks the double-resolution icon when the pixel scale is 2 or more.
        var retinaSuffix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
        return Resources.Load("Textures/Interface/Search/Other/Comet" + retinaSuffix) as Texture;
      } 
    }

    public override IList<string> Search
    {
      get
      {
        if (search == null)
        {
          // The base list is cached in search on first access and returned on later calls.
          search = base.Search as List<string>;
        }
        return search;
      }
    }
  }
}
