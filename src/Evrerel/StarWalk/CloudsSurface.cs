/*
 * Draws a body's cloud layer over its solid surface by scrolling the clouds texture with level
 * time on each material update and tinting the clouds on each color update. The stored
 * CloudsOffset and CloudsColor are also read by HDSurface to rotate and tint its own clouds layer.
 */
using UnityEngine;
using System;

namespace Evrerel.StarWalk
{
    public class CloudsSurface : SolidSurface
    {
        private Vector2 _cloudsOffset;
        private Color _cloudsColor;

        public CloudsSurface() : base()
        {
        }

        public Vector2 CloudsOffset
        {
            get {
                return this._cloudsOffset;
            }
            set {
                this._cloudsOffset = value;
            }
        }

        public Color CloudsColor
        {
            get {
                return this._cloudsColor;
            }
            set {
                // The stored value is the product with the fixed tint, so reading CloudsColor back
                // never returns exactly what was assigned unless the product happens to match.
                this._cloudsColor = new Color(0.196f, 0.156f, 0.117f, 1f) * value;
            }
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            float a = 0.07f;
            // The offset grows by 0.07 per 20 seconds of level time. IEEERemainder wraps it into
            // [-0.5, 0.5]: after 200 s, 0.07 × 10 = 0.7 becomes -0.3, which is the same texture
            // position.
            double b = Time.timeSinceLevelLoad / 20d;
            float c = (float)Math.IEEERemainder(a * b, 1);
            this.CloudsOffset = new Vector2(c, 0f);
            this.meshRenderer.material.SetTextureOffset("_CloudsTex", this.CloudsOffset);
        }

        protected override void UpdateColors(Color color)
        {
            base.UpdateColors(color);
            this.CloudsColor = color;
            this.meshRenderer.material.SetColor("_CloudsColor", this.CloudsColor);
        }
    }
}
