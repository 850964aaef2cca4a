/*
 * Extends NewsFeedPicture with a blurred copy of the current picture shown in a second sprite, and
 * with a modeProgress value that fades and zooms between the sharp and blurred versions. Whenever
 * the base shows a dummy or a loaded texture, the hooks downsample that texture into blurTexture.
 * They then run blurIterations two-pass blurs through the material built from blurShader and give
 * the result to blurImageSprite. OnLayout repeats the base mapping with a zoom that depends on
 * modeProgress, and copies the same UVs and size to the blur sprite.
 */
using System;
using UnityEngine;
using Evrerel.Service.Gallery;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedDetailPicture : NewsFeedPicture
    {
        public float modeProgress = 0;
        /// <summary>
        /// Divides the source size with integer division; for example, 1024x768 with 6 gives
        /// 170x128.
        /// </summary>
        public int downsample = 6;
        public int blurIterations = 2;
        /// <summary>
        /// Scaled by the target size for the shader's _Parameter, and each iteration adds i. At a
        /// width of 170 the first pass uses 1.7 and the second 2.7.
        /// </summary>
        public float blurSize = 0.01f;

        [SerializeField]
        private Sprite blurImageSprite;
        [SerializeField]
        private Shader blurShader;
        private Material blurMaterial;
        private RenderTexture blurTexture;

        private RenderTexture UpdateBlur(Texture tex)
        {
            // With a null texture nothing is rebuilt, and the previous blurTexture is returned.
            if(tex != null)
            {
                int rtW = tex.width / downsample;
                int rtH = tex.height / downsample;

                // A new render texture is made on each call; the old blurTexture is released
                // here.
                if(blurTexture != null)
                {
                    blurTexture.Release();
                    Destroy(blurTexture);
                }
                blurTexture = new RenderTexture(rtW, rtH, 0);
                blurTexture.Create();

                // This first blit copies and downscales the source into blurTexture.
                Graphics.Blit(tex, blurTexture);

                var buffer = RenderTexture.GetTemporary(rtW, rtH, 0);

                // Each iteration blurs blurTexture into the temporary buffer with pass 1, then
                // back with pass 2, so the result always ends in blurTexture.
                for(int i = 0; i < blurIterations; i++)
                {
                    blurMaterial.SetVector("_Parameter", new Vector4(blurSize * rtW + i, blurSize * rtH + i, 0f, 1f));

                    blurMaterial.mainTexture = blurTexture;

                    Graphics.Blit(blurTexture, buffer, blurMaterial, 1);
                    blurTexture.MarkRestoreExpected();

                    blurMaterial.mainTexture = buffer;

                    Graphics.Blit(buffer, blurTexture, blurMaterial, 2);
                    buffer.MarkRestoreExpected();
                }

                RenderTexture.ReleaseTemporary(buffer);
            }
            return blurTexture;
        }

        public override void Awake()
        {
            // Must run before base.Awake, because base.Awake calls ResetToDummy, which reaches
            // UpdateBlur through DummyPostEffect and needs blurMaterial.
            blurMaterial = new Material(blurShader);
            base.Awake();
        }

        protected override void DummyPostEffect()
        {
            base.DummyPostEffect();
            UpdateBlur(pictureProvider.DummyMaterial(isThumb).mainTexture);
            // The blur sprite uses the dummy material but shows the blurred texture.
            blurImageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
            blurImageSprite.SetTexture(blurTexture);
        }

        protected override void ImagePostEffect(Texture2D texture)
        {
            base.ImagePostEffect(texture);
            UpdateBlur(texture);
            blurImageSprite.SetMaterial(ImageMaterial);
            blurImageSprite.SetTexture(blurTexture);
        }

        protected override void DestroyPostEffect()
        {
            if(blurImageSprite != null)
            {
                var renderer = blurImageSprite.gameObject.GetComponent<MeshRenderer>();

                // Destroys the blur sprite's texture only when its material name starts with
                // ImageMaterial's name. The base DestroyTexture calls this hook.
                if(renderer != null && renderer.material != null && renderer.material.name.StartsWith(ImageMaterial.name) && renderer.material.mainTexture != null)
                {
                    Destroy(renderer.material.mainTexture);
                }
            }
        }

        public override void OnLayout()
        {
            base.OnLayout();

            if(imageSprite != null && imageSprite.material != null && ImageSize != Vector2.zero && size != Vector2.zero)
            {
                float wratio = ImageSize.x / size.x;
                float hratio = ImageSize.y / size.y;
                float tmp = Math.Min(wratio, hratio);
                // The zoom factor is 1.1 at modeProgress 0 and 1.0 at 1. The sharp sprite fades
                // out as progress rises, while the blurred sprite below stays opaque.
                Vector2 scale = new Vector2(wratio / tmp, hratio / tmp) * (1.1f - 0.1f * modeProgress);
                imageSprite.uv_size = scale;
                imageSprite.uv_left = (scale.x - 1) / 2;
                imageSprite.uv_top = (scale.y - 1) / 2;
                imageSprite.Anchor = new Control.anchor[] { Control.anchor.CENTER, Control.anchor.CENTER };
                imageSprite.DesignSize = new Vector2(ImageSize.x / wratio, ImageSize.y / hratio) / PixelScale;
                imageSprite.alpha = 1f - modeProgress;
                imageSprite.UpdateMesh();
                imageSprite.alpha = 1f - modeProgress;

                if(blurImageSprite != null && blurImageSprite.material != null)
                {
                    blurImageSprite.uv_size = imageSprite.uv_size;
                    blurImageSprite.uv_left = imageSprite.uv_left;
                    blurImageSprite.uv_top = imageSprite.uv_top;
                    blurImageSprite.Anchor = imageSprite.Anchor;
                    blurImageSprite.DesignSize = imageSprite.DesignSize;
                    blurImageSprite.UpdateMesh();
                    blurImageSprite.alpha = 1f;
                }
            }
        }
    }
}
