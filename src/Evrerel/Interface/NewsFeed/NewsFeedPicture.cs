/*
 * Shows one media picture in a sprite: first a dummy placeholder, then the thumbnail, then
 * optionally the full image, all fetched by id from a PictureProvider. Setting ImageId resets to
 * the dummy, marks the picture as a thumbnail and requests the thumbnail; setting IsThumb to false
 * requests the full image. Both load callbacks drop results whose id no longer matches ImageId.
 * They swap in the provider's image material when needed, set the texture, store ImageSize (which
 * reruns layout) and raise imageUpdated. Three empty virtual hooks let subclasses act after the
 * dummy, image and destroy steps.
 */
using System;
using Evrerel.Service.Gallery;
using UnityEngine;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedPicture : Control
    {
        /// <summary>
        /// Besides the ImageId setter, DestroyTexture also sets this to null.
        /// </summary>
        protected string imageId;
        protected PictureProvider pictureProvider;
        public Action<string> OnPictureClick;

        protected bool isInitialized = false;

        private ScaleMode imageMode;
        private Vector2 imageSize;

        private Material imageMaterial;
        [SerializeField]
        protected Sprite imageSprite;

        public event Action imageUpdated;

        protected bool isThumb = true;

        public NewsFeedPicture()
        {
        }

        public void Initialize(PictureProvider pictureProvider, string imageId)
        {
            // The provider has to be set before ImageId; in the other order the setter would skip
            // both the dummy reset and the thumbnail request.
            this.pictureProvider = pictureProvider;
            ImageId = imageId;
        }

        public string ImageId
        {
            get
            {
                return imageId;
            }
            set
            {
                // Setting the same id again does nothing, so no new fetch is made.
                if(imageId != value)
                {
                    ResetToDummy();
                    imageId = value;
                    // Setting this to true never triggers a request, so only the thumbnail is
                    // requested below.
                    IsThumb = true;
                    if(imageId != null && pictureProvider != null)
                    {
                        pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
                    }
                }
            }
        }

        public bool IsThumb
        {
            get
            {
                return isThumb;
            }
            set
            {
                if(isThumb != value)
                {
                    isThumb = value;
                    // Only a change to false requests the full image; it needs both an id and a
                    // provider.
                    if(imageId != null && !isThumb && pictureProvider != null)
                    {
                        pictureProvider.GetTextureByMediaId(imageId, false, ImageUpdate);
                    }
                }
            }
        }

        public bool HasMedia
        {
            get
            {
                return imageId != null && pictureProvider != null && pictureProvider.mediaData(imageId) != null;
            }
        }

        public ScaleMode ImageMode
        {
            get
            {
                return imageMode;
            }
            set
            {
                if(imageMode != value)
                {
                    imageMode = value;
                    OnLayout();
                }
            }
        }

        public Vector2 ImageSize
        {
            get
            {
                return imageSize;
            }
            set
            {
                if(imageSize != value)
                {
                    imageSize = value;
                    OnLayout();
                }
            }
        }

        public Material ImageMaterial
        {
            get
            {
                if(imageMaterial == null)
                {
                    // Fetched from the provider on first use and cached, so it needs
                    // pictureProvider to be set by then.
                    imageMaterial = pictureProvider.ImageMaterial();
                }

                return imageMaterial;
            }
        }

        public override void Awake()
        {
            base.Awake();

            ResetToDummy();

            // Covers an id and provider that were set before Awake ran.
            if(imageId != null && pictureProvider != null)
            {
                pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
            }
            isInitialized = true;
        }

        private void ResetToDummy()
        {
            // Does nothing without a sprite and a provider. Otherwise it destroys the loaded
            // texture, shows the dummy for the current thumbnail state, runs the subclass hook,
            // and takes ImageSize from the dummy texture's size.
            if(imageSprite != null && pictureProvider != null)
            {
                DestroyTexture();

                imageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
                imageSprite.SetTexture(pictureProvider.DummyMaterial(isThumb).mainTexture);

                DummyPostEffect();
                ImageSize = new Vector2(imageSprite.material.mainTexture.width, imageSprite.material.mainTexture.height);

                if(imageUpdated != null)
                {
                    imageUpdated();
                }
            }
        }

        public void DestroyTexture()
        {
            if(imageSprite != null)
            {
                var renderer = imageSprite.gameObject.GetComponent<MeshRenderer>();
                // Only a texture on a material whose name starts with ImageMaterial's name is
                // destroyed, so textures on other materials are left alone.
                if(renderer != null
                   && (renderer.material != null)
                   && renderer.material.name.StartsWith(ImageMaterial.name)
                   && renderer.material.mainTexture != null)
                {
                    Destroy(renderer.material.mainTexture);
                    // special case, texture object is destroyed only
                    // we need to keep material object not null for now
                    imageId = null;
                }
            }

            // The subclass hook runs whether or not a texture was destroyed.
            DestroyPostEffect();
        }

        private void ImageUpdate(string mediaId, Texture2D texture)
        {
            // Results that arrive for an earlier id, or after imageId was cleared, are ignored.
            if(texture != null && imageSprite != null && mediaId == ImageId)
            {
                texture.wrapMode = TextureWrapMode.Clamp;

                // It is expected that first set with specific shader is always called on prepared material for the shader in PictureProvider
                // Otherwise exceptions can be thrown and material reinitialized
                if(imageSprite.material == null || ((imageSprite.material != null) && (ImageMaterial != null) && !imageSprite.material.name.StartsWith(ImageMaterial.name)))
                {
                    imageSprite.SetMaterial(ImageMaterial);
                }

                imageSprite.SetTexture(texture);

                ImagePostEffect(texture);

                // Changing ImageSize calls OnLayout, so the new texture is mapped at once.
                ImageSize = new Vector2(texture.width, texture.height);

                if(imageUpdated != null)
                {
                    imageUpdated();
                }
            }
        }

        private void ThumbUpdate(string mediaId, Texture2D texture)
        {
            if(texture != null && imageSprite != null && mediaId == ImageId)
            {
                texture.wrapMode = TextureWrapMode.Clamp;

                // It is expected that first set with specific shader is always called on prepared material for the shader in PictureProvider
                // Otherwise exceptions can be thrown and material reinitialized
                if(imageSprite.material == null || ((imageSprite.material != null) && (ImageMaterial != null) && !imageSprite.material.name.StartsWith(ImageMaterial.name)))
                {
                    imageSprite.SetMaterial(ImageMaterial);
                }

                imageSprite.SetTexture(texture);

                ImagePostEffect(texture);

                ImageSize = new Vector2(texture.width, texture.height);

                if(imageUpdated != null)
                {
                    imageUpdated();
                }

                // If the full image is already wanted (isThumb is false), it is requested again
                // after the thumbnail has been shown.
                if(!isThumb && pictureProvider != null)
                {
                    pictureProvider.GetTextureByMediaId(imageId, isThumb, ImageUpdate);
                }
            }
        }

        public override void OnClick(Vector2 pos)
        {
            if(OnPictureClick != null)
            {
                // Passes the current id, which can be null after DestroyTexture.
                OnPictureClick(imageId);
            }
        }

        public override void OnLayout()
        {
            // The zero checks keep the ratios below from dividing by zero.
            if(imageSprite != null && imageSprite.material != null && ImageSize != Vector2.zero && size != Vector2.zero)
            {
                float wratio = ImageSize.x / size.x;
                float hratio = ImageSize.y / size.y;
                float tmp = Math.Min(wratio, hratio);
                float imageModeCoeff = IsThumb ? 1 : 1.1f;
                // For an image of 1000x500 in a control of 200x200, wratio is 5, hratio 2.5 and
                // tmp 2.5, giving (2, 1). The full image multiplies this by 1.1, giving (2.2,
                // 1.1), so uv_left is 0.6 and uv_top 0.05. A thumbnail gets 0.5 and 0.
                Vector2 scale = new Vector2(wratio / tmp, hratio / tmp) * imageModeCoeff;

                imageSprite.uv_size = scale;
                imageSprite.uv_left = (scale.x - 1) / 2;
                imageSprite.uv_top = (scale.y - 1) / 2;
                imageSprite.Anchor = new Control.anchor[] { Control.anchor.CENTER, Control.anchor.CENTER };
                // Both components work out to the control's size, here (200, 200) divided by
                // PixelScale.
                imageSprite.DesignSize = new Vector2(ImageSize.x / wratio, ImageSize.y / hratio) / PixelScale;
                imageSprite.alpha = 1f;
                imageSprite.UpdateMesh();
            }
        }

        /// <summary>
        /// Called from ResetToDummy after the dummy material and texture are applied, and before
        /// ImageSize is updated.
        /// </summary>
        protected virtual void DummyPostEffect()
        {
        }

        /// <summary>
        /// Called from both load callbacks after the texture is set, and before ImageSize is
        /// updated.
        /// </summary>
        protected virtual void ImagePostEffect(Texture2D texture)
        {
        }

        protected virtual void DestroyPostEffect()
        {
        }
    }
}
