/*
 * Draws a flat sprite surface that loads nothing, so it always reports ready and re-sends scale
 * and color to its material every frame.
 */
namespace Evrerel.StarWalk
{
    using UnityEngine;
    using Evrerel.Lib;

    public class SpriteSurface : BaseSurface {
        protected override void Update() {
            base.Update();
            UpdateMaterial();
        }

        protected override void UpdateMaterial() {
            // The selected object is drawn at MaxDefaultSize instead of its pixel size; _Scale is
            // that size as a fraction of screen height.
            var size = (SkyCore.selection.GetSelectedObject != solarObject) 
                 ? solarObject.PixelSize : solarObject.MaxDefaultSize;
            renderer.material.SetFloat("_Scale", size / Screen.height);

            var color = mainColor;
            color.a *= opacity * solarObject.InfoAnimationAlpha;
            renderer.material.SetColor("_Color", color);
        }

        public override bool IsReady {
            get { return true; }
            protected set { }
        }
    }
}
