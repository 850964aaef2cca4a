/*
 * Flat sprite surface that refreshes its scale and color every frame, and is always ready.
 */
using UnityEngine;

namespace Evrerel.Sky
{
  public class SpriteSurface : BaseSurface
  {
    public SpriteSurface() : base() { }
    
    protected override void Update()
    {
      base.Update();
      UpdateMaterial();
    }

    protected override void UpdateMaterial()
    {
      // The selected object uses its minimum allowed pixel size instead of its current projected
      // size.
      float pixelSize = SkyCoreBase.SelectedObject == solarObject ? solarObject.MinAllowablePixelSize : SkyCoreBase.Viewer.PixelSize(solarObject);
      // Scale is the pixel size as a fraction of screen height, so it is independent of
      // resolution.
      meshRenderer.material.SetFloat("_Scale", pixelSize / Screen.height);
      Color c = mainColor;
      c.a *= opacity * InfoState.AnimationAlpha(solarObject);
      meshRenderer.material.SetColor("_Color", c);
    }

    public override bool IsReady
    {
      get { return true; }
    }
  }
}
