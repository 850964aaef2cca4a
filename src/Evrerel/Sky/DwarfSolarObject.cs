/*
 * Search-list entry for dwarf planets, with a fixed type identifier and a per-object icon.
 */
using UnityEngine;

namespace Evrerel.Sky
{
  public class DwarfSolarObject:SmallSolarObject
  {
    public DwarfSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject)
     : base(elliptical, baseObject)
    {
    }


    public override string TypeIdentifier
    {
      get { return "Dwarfs"; }
    }


    public override Texture Icon
    {
      get
      {
        var retinaSuffix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
        // Loads an icon named after the object's tag and falls back to the generic dwarf icon when
        // none exists.
        var result = Resources.Load("Textures/Interface/Search/Dwarfs/" + tag + retinaSuffix) as Texture;
        if (result == null)
        {
          result = Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + retinaSuffix) as Texture;
        }
        return result;
      } 
    }
  }
}
