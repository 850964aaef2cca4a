/*
 * Solid surface that also scrolls a clouds texture horizontally over time and tints the clouds
 * from the surface color.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class CloudsSurface : SolidSurface
  {
    private Vector2 _cloudsOffset;
    private Color _cloudsColor;
    public CloudsSurface()
      : base()
    {
    }

    public Vector2 CloudsOffset 
    {
      get { return _cloudsOffset; }
      set { _cloudsOffset = value; }
    }

    public Color CloudsColor
    {
      get { return _cloudsColor; }
      // The stored color is always the given color multiplied by a fixed brownish tint, so reading
      // it back does not return the value that was set.
      set { _cloudsColor = new Color(0.196f, 0.156f, 0.117f, 1f) * value; }
    }

    protected override void UpdateMaterial()
    {
      base.UpdateMaterial();

      float cloudsSpeed = 1.4f / 20;
      double cameraTime = Time.timeSinceLevelLoad / 20.0;
      // IEEERemainder keeps the offset within -0.5 to 0.5; for example, after 200 seconds 0.07 *
      // 10 = 0.7, which gives -0.3.
      CloudsOffset = new Vector2((float)Math.IEEERemainder(cloudsSpeed * cameraTime, 1), 0);
      meshRenderer.material.SetTextureOffset("_CloudsTex", CloudsOffset);
    }

    protected override void UpdateColors(Color color)
    {
      base.UpdateColors(color);
      CloudsColor = color;
      meshRenderer.material.SetColor("_CloudsColor", CloudsColor);
    }
  }
}
