/*
 * Base class for gallery picture sources backed by a GalleryProvider. Subclasses choose the
 * attachment of a media item to use through imageAttachment and the placeholder resource through
 * dummyResourcePath. GetTextureByMediaId chains three asynchronous steps: it fetches the media
 * data, then the chosen attachment's file path, then loads that file into a texture and reports it
 * with the media id. The synchronous helpers look up media data directly and resolve the content
 * type or path for the same attachment choice.
 */
using System;
using System.IO;
using UnityEngine;

namespace Evrerel.Service.Gallery {
    
  public abstract class PictureProvider {
    protected GalleryProvider galleryProvider;
    protected UnityEngine.Material dummyMaterial;
    protected UnityEngine.Material dummyMaterialThumb;

    public PictureProvider(GalleryProvider galleryProvider) {
      this.galleryProvider = galleryProvider;
    }

    /// <summary>
    /// Leaves galleryProvider null, so the methods that use it rely on a subclass to set it.
    /// </summary>
    protected PictureProvider() {
    }

    /// <summary>
    /// Each kind of dummy material, thumbnail or full, is built once on first use and cached; its
    /// texture comes from the subclass's dummyResourcePath.
    /// </summary>
    public UnityEngine.Material DummyMaterial(bool isThumb)
    {
      if (isThumb) {
        if (dummyMaterialThumb == null) {
          dummyMaterialThumb = (Material) GameObject.Instantiate(Resources.Load("Materials/SimpleColoredAlpha"));
          string dummyThumbPath = dummyResourcePath(true);
          dummyMaterialThumb.mainTexture = (Texture2D) Resources.Load(dummyThumbPath);
        }
        return dummyMaterialThumb;
      } else {
        if (dummyMaterial == null) {
          dummyMaterial = (Material) GameObject.Instantiate(Resources.Load("Materials/SimpleColoredAlpha"));
          string dummyImagePath = dummyResourcePath(false);
          dummyMaterial.mainTexture = (Texture2D) Resources.Load(dummyImagePath);
        }
        return dummyMaterial;
      }
    }

    public UnityEngine.Material ImageMaterial() {
      // Returns a new material instance on every call, unlike the cached dummies.
      return (Material) GameObject.Instantiate(Resources.Load("Materials/SimpleColored"));
    }

    public void GetTextureByMediaId(string mediaId, bool isThumb, Action<string, Texture2D> textureUpdate) {
      galleryProvider.RequestMediaData(mediaId,
          (MediaItem) => {
            // Missing data, or an item with no sizes, ends the chain without a callback; so does a
            // missing file below.
            if (MediaItem == null || MediaItem.Sizes.Length == 0) {
              return;
            }

            galleryProvider.RequestMediaAttachment(mediaId, imageAttachment(MediaItem, isThumb),
              (imagePath) => {
                if (File.Exists(imagePath)) {
                  // The local path is turned into a file URL for the loader.
                  TextureLoader.LoadTextureDirect("file://" + imagePath, (texture) => {
                    textureUpdate(mediaId, texture);
                  });
                }
              });
          });
    }

    public void mediaData(string mediaId, Action<MediaItem> mediaDataUpdated) {
      galleryProvider.RequestMediaData(mediaId, (mediaData) => {
        mediaDataUpdated(mediaData);
      });
    }

    public MediaItem mediaData(string mediaId) {
      return galleryProvider.getMedia(mediaId);
    }

    protected virtual string imageAttachment(MediaItem picData, bool isThumb)
    {
      return null;
    }

    public virtual string imageContentType(string imageId, bool isThumb) {
      MediaItem picData = mediaData(imageId);
      string imageAttach = imageAttachment(picData, isThumb);
      return picData.ContentType(imageAttach);
    }

    public virtual string imagePath(string imageId, bool isThumb) {
      MediaItem picData = mediaData(imageId);
      string imageAttach = imageAttachment(picData, isThumb);
      return galleryProvider.ImagePath(imageId, imageAttach);
    }

    public virtual string dummyResourcePath(bool isThumb) {
      return null;
    }
  }
}
