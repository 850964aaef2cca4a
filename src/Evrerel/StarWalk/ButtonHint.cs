/*
 * Text hint that fades its alpha toward a target set by SetAlpha or IsVisible, and sweeps a
 * highlight across the text through a material created on the first Update. Clicks reach the base
 * class first and are then raised as OnButtonClick.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.StarWalk
{
    public class ButtonHint : SpriteText
    {
        public event Action OnHide, OnButtonClick;
        public float interfaceAnimationSpeed = 1f;
        private float currentCenter;
        private bool captionMaterialSet;
        private float targetAlpha;

        public override void Awake()
        {
            base.Awake();

        }

        public void SetAlpha(float alphaValue, bool immediately)
        {
            targetAlpha = alphaValue;
            if (immediately)
            {
                // An immediate change fires OnHide whenever the alpha actually changes, for
                // showing as well as hiding.
                if (alpha != alphaValue && OnHide != null)
                    OnHide();
                alpha = alphaValue;
            }
        }

        protected override void Update()
        {
            base.Update();
            DesignSize.x = RealTextWidth;
            // This runs every frame, so OnHide fires on each frame where go_to returns false while
            // alpha is zero.
            if (!MathEx.go_to(ref alpha, targetAlpha, Time.deltaTime * interfaceAnimationSpeed) && alpha == 0f && OnHide != null)
            {
                OnHide();
            }

            if (!captionMaterialSet)
            {
                TextMaterial = Instantiate(Resources.Load("Materials/TextExperiment") as Material);
                TextMaterial.SetTexture("_MainTex", font.font.material.mainTexture);
                TextMaterial.SetFloat("_Width", 20f * PixelScale);
                captionMaterialSet = true;
            }
            // On a 1920x1080 screen, for example, the sweep spans 1920 pixels and advances 480 per
            // second, so one pass takes four seconds.
            float speed = Mathf.Max(Screen.width, Screen.height) / 4;

            float totalWidth = Mathf.Max(Screen.width, Screen.height);
            float textWidth = get_size(false).x;
            if (textWidth != 0 && alpha != 0)
            {
                currentCenter += Time.deltaTime * speed;

                currentCenter = MathEx.CircleRemainder(currentCenter, totalWidth);


                // This gives 1 for Left alignment and 0 for every other alignment.
                float alignFactor = horizontalAlignment == HorizontalAlignment.Left ? (horizontalAlignment == HorizontalAlignment.Center ? 0.5f : 1f) : 0f;
                TextMaterial.SetFloat("_Center", currentCenter - (totalWidth - alignFactor * textWidth) / 2f);

            }
            else
            {
                // Resetting while the text is hidden or empty restarts the sweep from zero when it
                // shows again.
                currentCenter = 0f;
            }
        }

        public override void OnClick(Vector2 pos)
        {
            base.OnClick(pos);

            if (OnButtonClick != null)
            {
                OnButtonClick();
            }
        }

        public bool IsVisible
        {
            get
            {
                // This reports the target rather than the current alpha, so it turns false as soon
                // as a fade-out begins.
                return targetAlpha == 1f;
            }
            set
            {
                // Setting this animates the fade without jumping.
                SetAlpha(value ? 1 : 0, false);
            }
        }
    }
}
