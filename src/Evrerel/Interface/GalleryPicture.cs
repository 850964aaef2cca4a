/*
 * A gallery cell that shows one picture by media id: first the provider's dummy placeholder, then
 * a thumbnail, and the full image once IsThumb is false. Textures come from the picture provider
 * through callbacks, and each callback compares its id with the current one, so late results for a
 * replaced id are dropped. Each texture swap sets ImageSize, which relayouts, and raises
 * imageUpdated. OnLayout fits the texture to the cell by choosing UV size, offset and sprite size
 * per ScaleMode, and the _TO_FIT modes blend two layouts by modeProgress.
 */
using System;
using System.Linq;
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.Service.Gallery;

namespace Evrerel.Interface
{
    public class GalleryPicture : Control
    {
        /// <summary>
        /// Current media id; null means no texture is requested.
        /// </summary>
        protected string imageId;
        private PictureProvider pictureProvider;

        public event Action imageUpdated;

        private ScaleMode imageMode;
        /// <summary>
        /// Blend factor for the _TO_FIT modes, 0 for the starting layout and 1 for the fit layout;
        /// setting it does not relayout by itself.
        /// </summary>
        public float modeProgress;

        /// <summary>
        /// isThumb true means only the thumbnail is wanted. isDummy is true while the placeholder
        /// is shown, which makes OnLayout pick pixel-perfect modes.
        /// </summary>
        private bool isThumb = true;
        protected bool isDummy = true;

        private Vector2 imageSize;
        private Material imageMaterial = null;

        /// <summary>
        /// The provider is set before the id so that the ImageId setter can request the thumbnail
        /// at once.
        /// </summary>
        public void Initialize(PictureProvider pictureProvider, string imageId)
        {
            this.pictureProvider = pictureProvider;
            this.ImageId = imageId;
        }

        public string ImageId
        {
            get
            {
                return imageId;
            }

            set
            {
                // Only a different id resets. The size is cleared, the placeholder returns, and a
                // thumbnail is requested even when IsThumb is false; ThumbUpdate then chains the
                // full image.
                if (imageId != value)
                {
                    imageSize = Vector2.zero;
                    imageId = value;
                    ResetToDummy();

                    if (imageId != null && pictureProvider != null)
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
                // Turning IsThumb off requests the full image; turning it back on keeps whatever
                // texture is already shown.
                if (isThumb != value)
                {
                    isThumb = value;
                    if (imageId != null && !isThumb && pictureProvider != null)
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
                // True when the provider has media data for the id with at least one Sizes entry;
                // mediaData is looked up twice.
                return imageId != null && pictureProvider != null && pictureProvider.mediaData(imageId) != null && pictureProvider.mediaData(imageId).Sizes.Length > 0;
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
                // Layout(parent) reruns only on an actual change, as in ImageSize.
                if (imageMode != value)
                {
                    imageMode = value;
                    Layout(parent);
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
                if (imageSize != value)
                {
                    imageSize = value;
                    Layout(parent);
                }
            }
        }


        public Material ImageMaterial
        {
            get
            {
                // Created by the provider on first use and cached, so the provider must be set by
                // then; its name serves as a prefix to recognize the image material.
                if (imageMaterial == null)
                {
                    imageMaterial = pictureProvider.ImageMaterial();
                }
                return imageMaterial;
            }
        }


        public override void Awake()
        {
            base.Awake();
            ResetToDummy();

            // Repeats the ImageId setter's work for an id assigned before this control woke.
            if (imageId != null && pictureProvider != null)
            {
                pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
            }
        }

        private void ResetToDummy()
        {            
            // Does nothing without a sprite and a provider. The loaded texture is destroyed before
            // the dummy material replaces it. The dummy texture's pixel size becomes ImageSize,
            // which gives OnLayout a non-zero size.
            if (imageSprite != null && pictureProvider != null)
            {
                DestroyTexture();
                imageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
                imageSprite.SetTexture(pictureProvider.DummyMaterial(isThumb).mainTexture);
                isDummy = true;
                this.ImageSize = new Vector2(imageSprite.material.mainTexture.width, imageSprite.material.mainTexture.height);
                if (imageUpdated != null)
                {
                    imageUpdated();
                }
            }
        }

        public void DestroyTexture()
        {
            if (imageSprite != null)
            {
                //destroy loaded image
                MeshRenderer meshRenderer = imageSprite.gameObject.GetComponent<MeshRenderer>();
                // Only a texture on the provider's image material is destroyed, never the dummy
                // one. The name is matched by prefix because Unity names a per-renderer material
                // copy after its source with an added suffix.
                if (meshRenderer != null && meshRenderer.material != null && meshRenderer.material.name.StartsWith(ImageMaterial.name) && ((Renderer)meshRenderer).material.mainTexture != null)
                {
                    GameObject.Destroy(((Renderer)meshRenderer).material.mainTexture); //when we destroy material - remote image leaks. lets destroy it ourself
                }
            }
        }


        /// <summary>
        /// Callback for full-size textures. It switches the sprite to the image material when
        /// needed, and it destroys the old loaded texture only when the new one differs, so
        /// redelivering the same texture keeps it alive.
        /// </summary>
        private void ImageUpdate(string mediaId, Texture2D texture)
        {
            if (texture != null && imageSprite != null && mediaId == ImageId)
            {
                texture.wrapMode = TextureWrapMode.Clamp;
                if (imageSprite.material == null || (imageSprite.material != null && ImageMaterial != null && !imageSprite.material.name.StartsWith(ImageMaterial.name)))
                {
                    imageSprite.SetMaterial(ImageMaterial);
                }
                if (imageSprite.material != null && imageSprite.material.mainTexture != texture)
                {
                    DestroyTexture();
                }
                imageSprite.SetTexture(texture);
                this.isDummy = false;
                this.ImageSize = new Vector2(texture.width, texture.height);
                if (imageUpdated != null)
                {
                    imageUpdated();
                }
            }
        }
        /// <summary>
        /// Callback for thumbnails. It works like ImageUpdate but keeps the previous texture. If
        /// IsThumb was turned off by the time it arrives, the full image is requested next with
        /// isThumb false, so the full image follows the thumbnail.
        /// </summary>
        private void ThumbUpdate(string mediaId, Texture2D texture)
        {
            if (texture != null && imageSprite != null && mediaId == ImageId)
            {
                texture.wrapMode = TextureWrapMode.Clamp;
                if (imageSprite.material == null || (imageSprite.material != null && ImageMaterial != null && !imageSprite.material.name.StartsWith(ImageMaterial.name)))
                {
                    imageSprite.SetMaterial(ImageMaterial);
                }

                imageSprite.SetTexture(texture);
                this.isDummy = false;
                this.ImageSize = new Vector2(texture.width, texture.height);
                if (imageUpdated != null)
                {
                    imageUpdated();
                }
                if (!isThumb && pictureProvider != null)
                {
                    pictureProvider.GetTextureByMediaId(imageId, isThumb, ImageUpdate);
                }
            }
        }


        [SerializeField]
        private Sprite imageSprite;

        public Action<string> OnPictureClick;

        /// <summary>
        /// Reports this cell's media id, not an index, to the listener.
        /// </summary>
        public override void OnClick(Vector2 pos)
        {
            if (OnPictureClick != null)
            {
                OnPictureClick(imageId);
            }

        }

        public override void OnLayout()
        {
            // Nothing is laid out until the sprite has a material and ImageSize is non-zero, which
            // ResetToDummy or a texture callback provides.
            if (imageSprite != null && imageSprite.material != null && imageSize != Vector2.zero)
            {
                ScaleMode actualImageMode = ImageMode;
                // The placeholder is not laid out like a photo. The plain fill and fit modes map
                // to pixel-perfect fill, and the animated ones to a pixel-perfect blend. Modes not
                // listed, such as STRETCH, stay as they are.
                if (isDummy)
                {
                    switch (ImageMode)
                    {
                        case ScaleMode.SCALE_FILL:        actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF; break;
                        case ScaleMode.ASPECT_FILL:       actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF; break;
                        case ScaleMode.ASPECT_FIT:        actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF; break;
                        case ScaleMode.ASPECT_FILL_TO_FIT:        actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT;         break;
                        case ScaleMode.ASPECT_FILL_TO_FIT_CALINFO:        actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT;         break;
                        case ScaleMode.ASPECT_FILLPIXELPERF:          actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF;                break;
                        case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT:          actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT;         break;
                        case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT_CALINFO:  actualImageMode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT_CALINFO; break;
                        default: actualImageMode = ImageMode;                                  break;
                    }
                }
                switch (actualImageMode)
                {
                    case ScaleMode.STRETCH:
                        break;
                    case ScaleMode.SCALE_FILL:
                        // Full texture at its own pixel size divided by PixelScale, centered; the
                        // cell size plays no part.
                        imageSprite.uv_size = Vector2.one;
                        imageSprite.uv_left = 0;
                        imageSprite.uv_top = 0;
                        imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER};
                        imageSprite.DesignSize = ImageSize / PixelScale;
                        break;
                    case ScaleMode.ASPECT_FILL:
                        {
                            // Example: a 2000×1000 image in a 500×500 cell gives scales 4 and 2,
                            // min 2, uv_size (2,1), uv_left 0.5 and uv_top 0. DesignSize is then
                            // 500×500 divided by PixelScale, the cell size.
                            float xScale = ImageSize.x / size.x;
                            float yScale = ImageSize.y / size.y;
                            float minScale = Math.Min(xScale, yScale);
                            Vector2 uvSize = new Vector2(xScale / minScale, yScale / minScale);
                            imageSprite.uv_size = uvSize;
                            imageSprite.uv_left = (uvSize.x - 1) / 2;
                            imageSprite.uv_top = (uvSize.y - 1) / 2;
                            imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                            imageSprite.DesignSize = new Vector2(ImageSize.x / xScale, ImageSize.y / yScale) / PixelScale;
                        }
                        break;
                    case ScaleMode.ASPECT_FIT:
                        {
                            float xScale = ImageSize.x / size.x;
                            float yScale = ImageSize.y / size.y;
                            // For the same image, max scale 4 gives DesignSize 500×250 divided by
                            // PixelScale with the full UV range.
                            float maxScale = Math.Max(xScale, yScale);
                            imageSprite.uv_size = Vector2.one;
                            imageSprite.uv_left = 0;
                            imageSprite.uv_top = 0;
                            imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                            imageSprite.DesignSize = ((Vector2)ImageSize) / maxScale / PixelScale;
                        }
                        break;
                    /*** animation support ***/
                    case ScaleMode.ASPECT_FILL_TO_FIT:
                        {
                            // modeProgress 0 reproduces ASPECT_FILL and 1 reproduces ASPECT_FIT:
                            // UV size and offset blend linearly, while each axis's divisor moves
                            // from its own scale to the larger one. Example at 0.5 with the
                            // 2000×1000 image: uv_size (1.5,1), uv_left 0.25, DesignSize 2000/4 by
                            // 1000/3, about 500×333, before PixelScale.
                            float xScale = ImageSize.x / size.x;
                            float yScale = ImageSize.y / size.y;
                            float minScale = Math.Min(xScale, yScale);
                            float maxScale = Math.Max(xScale, yScale);
                            Vector2 uvSize = new Vector2(xScale / minScale, yScale / minScale);
                            imageSprite.uv_size = uvSize + (Vector2.one - uvSize) * modeProgress;
                            imageSprite.uv_left = (uvSize.x - 1) / 2 * (1 - modeProgress);
                            imageSprite.uv_top = (uvSize.y - 1) / 2 * (1 - modeProgress);
                            imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                            imageSprite.DesignSize = new Vector2(ImageSize.x / (xScale + (maxScale - xScale) * modeProgress),
                                                                 ImageSize.y / (yScale + (maxScale - yScale) * modeProgress)
                                                                ) / PixelScale;
                        }
                        break;
/** expand by 10% and inset first to give polaroid effect, then add .. **/
                    case ScaleMode.ASPECT_FILL_TO_FIT_CALINFO:
                        {
                            float xScale = ImageSize.x / size.x;
                            float yScale = ImageSize.y / size.y;
                            float minScale = Math.Min(xScale, yScale);
                            float maxScale = Math.Max(xScale, yScale);
                            
                            // The starting UV is the fill UV times 1.1 − 0.1·modeProgress, so that
                            // factor reaches 1 at the end, where the result matches ASPECT_FIT.
                            // Example: a fill UV of (2,1) starts at (2.2,1.1), with uv_left 0.6
                            // and uv_top 0.05.
                            Vector2 uvSizeBegin = new Vector2(xScale / minScale, yScale / minScale) * (1.1f - 0.1f * modeProgress);
                            imageSprite.uv_size = uvSizeBegin + (Vector2.one - uvSizeBegin) * modeProgress;
                            imageSprite.uv_left = (uvSizeBegin.x - 1) / 2 * (1 - modeProgress);
                            imageSprite.uv_top = (uvSizeBegin.y - 1) / 2 * (1 - modeProgress);
                            imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                            imageSprite.DesignSize = new Vector2(ImageSize.x / (xScale + (maxScale - xScale) * modeProgress),
                                                                 ImageSize.y / (yScale + (maxScale - yScale) * modeProgress)
                                                                ) / PixelScale;
                        }
                        break;

                    case ScaleMode.ASPECT_FILLPIXELPERF:
                        {
                            // UV size is the raw image-to-cell ratio per axis, not normalized by
                            // the smaller one, while DesignSize still equals the cell size over
                            // PixelScale. Example: a 64×64 placeholder in a 500×500 cell gives
                            // uv_size 0.128 and uv_left −0.436.
                            float xScale = ImageSize.x / size.x;
                            float yScale = ImageSize.y / size.y;
                            Vector2 uvSize = new Vector2(xScale, yScale);
                            imageSprite.uv_size = uvSize;
                            imageSprite.uv_left = (uvSize.x - 1) / 2;
                            imageSprite.uv_top = (uvSize.y - 1) / 2;
                            imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                            imageSprite.DesignSize = new Vector2(ImageSize.x / xScale, ImageSize.y / yScale) / PixelScale;
                        }
                        break;

                    case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT:
                        {
                            float xScale = ImageSize.x / size.x;
                            float yScale = ImageSize.y / size.y;
                            // Blends from the pixel-perfect layout at modeProgress 0 to ASPECT_FIT
                            // at 1, the same way ASPECT_FILL_TO_FIT does.
                            float maxScale = Math.Max(xScale, yScale);

                            Vector2 uvSize = new Vector2(xScale, yScale);
                            imageSprite.uv_size = uvSize + (Vector2.one - uvSize) * modeProgress;
                            imageSprite.uv_left = (uvSize.x - 1) / 2 * (1 - modeProgress);
                            imageSprite.uv_top = (uvSize.y - 1) / 2 * (1 - modeProgress);
                            imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
                            imageSprite.DesignSize = new Vector2(ImageSize.x / (xScale + (maxScale - xScale) * modeProgress),
                                                                 ImageSize.y / (yScale + (maxScale - yScale) * modeProgress)
                                                                ) / PixelScale;
                        }
                        break;

                }///of switch
                // The mesh is rebuilt after every layout that passes the check above, whichever
                // case ran.
                imageSprite.UpdateMesh();
            }
        }
    }
}
