/*
 * Shows one gallery image in a UI control, moving from a dummy placeholder to a thumbnail and,
 * when asked, to the full image, all fetched through a PictureProvider. Setting ImageId resets the
 * sprite to the dummy and requests the thumbnail. ThumbUpdate installs the thumbnail and, if
 * IsThumb was switched off meanwhile, chains the full-size request handled by ImageUpdate. Each
 * texture change sets ImageSize, whose setter reruns OnLayout, and raises imageUpdated. Callbacks
 * drop results whose mediaId no longer equals ImageId.
 */
using System;
using UnityEngine;
using Evrerel.Service.Gallery;

namespace Evrerel.Interface {
    public class SkyTonightPicture : Control {
        protected string imageId;
        /// <summary>
        /// Switching to false with an id and provider set requests the full image at once;
        /// switching back to true requests nothing.
        /// </summary>
        public bool IsThumb { get { return isThumb; } set { if (isThumb != value) { isThumb = value; if (imageId != null && !isThumb && pictureProvider != null) pictureProvider.GetTextureByMediaId(imageId, false, ImageUpdate); } } }
        public bool HasMedia { get { return imageId != null && pictureProvider != null && pictureProvider.mediaData(imageId) != null; } }
        protected bool isThumb = true;
        protected PictureProvider pictureProvider;
        protected bool isInitialized;

        private ScaleMode imageMode;
        private Vector2 imageSize;
        private Material imageMaterial;

        [SerializeField]
        protected Sprite imageSprite;
        public event Action imageUpdated;

        public ScaleMode ImageMode { get { return imageMode; } set { if (imageMode != value) { imageMode = value; OnLayout(); } } }
        public Vector2 ImageSize { get { return imageSize; } set { if (imageSize != value) { imageSize = value; OnLayout(); } } }
        /// <summary>
        /// Created lazily from the provider; its name is the prefix that DestroyTexture and both
        /// callbacks use to tell downloaded-image materials from dummy ones.
        /// </summary>
        public Material ImageMaterial { get { if (imageMaterial == null) imageMaterial = pictureProvider.ImageMaterial(); return imageMaterial; } }
        public Action<string> OnPictureClick;

        public void Initialize(PictureProvider pictureProvider, string imageId) {
            this.pictureProvider = pictureProvider;
            // The provider must be stored first, because the ImageId setter only fetches when
            // pictureProvider is set.
            ImageId = imageId;
        }

        public string ImageId {
            get { return imageId; }
            set {
                if (imageId != value) {
                    // This runs before the new id is stored because DestroyTexture may null
                    // imageId, which would otherwise wipe the new id. The dummy is still chosen
                    // with the previous isThumb value.
                    ResetToDummy();
                    imageId = value;
                    // Each new id starts in thumbnail mode, so the full image is fetched only
                    // after IsThumb is set to false again.
                    IsThumb = true;

                    if (imageId != null && pictureProvider != null)
                        pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
                }
            }
        }

        public override void Awake() {
            base.Awake();
            ResetToDummy();
            if (imageId != null && pictureProvider != null)
                pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
            isInitialized = true;
        }

        private void ResetToDummy() {
            if (imageSprite != null && pictureProvider != null) {
                DestroyTexture();
                imageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
                imageSprite.SetTexture(pictureProvider.DummyMaterial(isThumb).mainTexture);
                ImageSize = new Vector2(imageSprite.material.mainTexture.width, imageSprite.material.mainTexture.height);
                if (imageUpdated != null)
                    imageUpdated();
            }
        }

        public void DestroyTexture() {
            if (imageSprite != null) {
                MeshRenderer mr = imageSprite.gameObject.GetComponent<MeshRenderer>();
                if (mr != null) {
                    if (mr.material != null) {
                        // Unity names a renderer's material copy with a suffix, hence StartsWith.
                        // Only textures on ImageMaterial-derived materials are destroyed, so dummy
                        // textures are left alone.
                        if (mr.material.name.StartsWith(ImageMaterial.name)) {
                            if (mr.material.mainTexture != null) {
                                UnityEngine.Object.Destroy(mr.material.mainTexture);
                                imageId = null;
                            }
                        }
                    }
                }
            }
        }

        private void ImageUpdate(string mediaId, Texture2D texture) {
            if (texture != null && imageSprite != null && mediaId == ImageId) {
                texture.wrapMode = TextureWrapMode.Clamp;
                // Switches to ImageMaterial only when the sprite has no material or still has a
                // different one, such as the dummy.
                if (imageSprite.material == null || (imageSprite.material != null && ImageMaterial != null && !imageSprite.material.name.StartsWith(ImageMaterial.name))) {
                    imageSprite.SetMaterial(ImageMaterial);
                }
                imageSprite.SetTexture(texture);
                ImageSize = new Vector2(texture.width, texture.height);
                if (imageUpdated != null)
                    imageUpdated();
            }
        }

        private void ThumbUpdate(string mediaId, Texture2D texture) {
            if (texture != null && imageSprite != null && mediaId == ImageId) {
                texture.wrapMode = TextureWrapMode.Clamp;
                if (imageSprite.material == null || (imageSprite.material != null && ImageMaterial != null && !imageSprite.material.name.StartsWith(ImageMaterial.name))) {
                    imageSprite.SetMaterial(ImageMaterial);
                }
                imageSprite.SetTexture(texture);
                ImageSize = new Vector2(texture.width, texture.height);
                if (imageUpdated != null)
                    imageUpdated();
                // Chains the full-size request after the thumbnail when full mode was chosen while
                // the thumbnail was loading.
                if (!isThumb && pictureProvider != null)
                    pictureProvider.GetTextureByMediaId(imageId, isThumb, ImageUpdate);
            }
        }

        public override void OnClick(Vector2 pos) {
            if (OnPictureClick != null)
                OnPictureClick(imageId);
        }

        public override void OnLayout() {
            // Waits until both the image and the control have non-zero sizes, which keeps the
            // divisions below away from zero.
            if (this.imageSprite != null && imageSprite.material != null && ImageSize != Vector2.zero && size != Vector2.zero) {
                float uv_w = ImageSize.x / size.x;
                float uv_h = ImageSize.y / size.y;
                // Dividing both ratios by the smaller one makes one UV axis 1 and the other at
                // least 1. For example, a 200x100 image in a 100x100 control gives uv (2,1),
                // uv_left 0.5, uv_top 0, and a DesignSize equal to the control size over
                // PixelScale.
                float k = Math.Min(uv_w, uv_h);
                var uv = new Vector2(uv_w / k, uv_h / k);
                imageSprite.uv_size = uv;
                imageSprite.uv_left = (uv.x - 1) / 2;
                imageSprite.uv_top = (uv.y - 1) / 2;
                imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                imageSprite.DesignSize = new Vector2(ImageSize.x / uv_w, ImageSize.y / uv_h) / PixelScale;
                imageSprite.alpha = 1;
                imageSprite.UpdateMesh();
            }
        }
    }
}
