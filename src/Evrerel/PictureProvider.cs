/*
 * Base for providers that turn gallery media ids into Unity textures and materials. Subclasses
 * choose which attachment serves thumbnails or full images and which resource is the placeholder
 * texture. This class chains GalleryProvider's media-data and attachment requests and loads the
 * resulting file as a texture.
 */
namespace Evrerel
{
    using System;
    using System.IO;
    using UnityEngine;

	public abstract class PictureProvider  {

		protected GalleryProvider galleryProvider;
		public PictureProvider(GalleryProvider galleryProvider) {
			this.galleryProvider = galleryProvider;
		}

        protected PictureProvider() {
        }

        /// <summary>
        /// One placeholder material per size is instantiated on first use and then shared by all
        /// callers. Its texture comes from the subclass's dummyResourcePath.
        /// </summary>
        public Material DummyMaterial(bool isThumb) {
            if(isThumb) {
                if(dummyMaterialThumb == null) {
                    dummyMaterialThumb = (Material)GameObject.Instantiate (Resources.Load ("Materials/SimpleColoredAlpha"));
                    string textureResource = dummyResourcePath(true);
			        dummyMaterialThumb.mainTexture    = (Texture2D) Resources.Load (textureResource);
                }
                return dummyMaterialThumb;
            } else {
                if(dummyMaterial == null) {
                    dummyMaterial = (Material)GameObject.Instantiate (Resources.Load ("Materials/SimpleColoredAlpha"));
                    string textureResource = dummyResourcePath(false);
			        dummyMaterial.mainTexture    = (Texture2D) Resources.Load (textureResource);
                }
                return dummyMaterial;
            } 
		}

        public Material ImageMaterial() {
			// Unlike the placeholders, a new material instance is made on every call.
			return (Material) GameObject.Instantiate (Resources.Load ("Materials/SimpleColored"));
		}

        /// <summary>
        /// Media data must arrive before the attachment is requested, since the attachment path
        /// depends on it. If the file is missing afterwards, textureUpdate is never called. The
        /// media id is passed back so callers can match results to requests.
        /// </summary>
        public void GetTextureByMediaId (string mediaId, bool isThumb, Action<string, UnityEngine.Texture2D> textureUpdate) {

            this.galleryProvider.RequestMediaData (mediaId, delegate(GalleryPictureData mediaData) {

                galleryProvider.RequestMediaAttachment (mediaId, imageAttachment(mediaData, isThumb), delegate(string imagePath) {
                    if(File.Exists(imagePath)) {

                        TextureLoader.LoadTextureDirect("file://" + imagePath, delegate(UnityEngine.Texture2D texture) {

                            textureUpdate(mediaId, texture);

                        });
                    }
                });
            });
        }

        public void mediaData (string mediaId, Action<GalleryPictureData> mediaDataUpdated) {
            galleryProvider.RequestMediaData (mediaId, delegate(GalleryPictureData mediaData) {
                mediaDataUpdated (mediaData);
            });
        }

        /// <summary>
        /// Synchronous: returns null until RequestMediaData has stored data for the id.
        /// </summary>
        public GalleryPictureData mediaData(string mediaId) {
            return galleryProvider.getMedia (mediaId);
        }

        protected virtual string imageAttachment(GalleryPictureData picData, bool isThumb) {
            return null;
        }

        public virtual string imageContentType(string imageId, bool isThumb) {
            var picData = mediaData(imageId);
            var attachment = imageAttachment(picData, isThumb);
            return picData.ContentType(attachment);
        }

        /// <summary>
        /// Needs media data already loaded for imageId, because GalleryProvider.ImagePath reads it
        /// from its cache and throws otherwise.
        /// </summary>
        public virtual string imagePath(string imageId, bool isThumb) {
            var picData = mediaData(imageId);
            var attachment = imageAttachment(picData, isThumb);
            return galleryProvider.ImagePath (imageId, attachment);
        }

        protected Material dummyMaterial;
        protected Material dummyMaterialThumb;
        public virtual string dummyResourcePath(bool isThumb) {
            return null;
        }
    }
}
