/*
 * Displays one gallery picture in imageSprite, moving from the dummy material to the thumbnail
 * and, when IsThumb is false, on to the full image. Setting ImageId resets the sprite to the dummy
 * and asks GalleryProvider for the thumbnail. ThumbUpdate loads the thumbnail from disk and, if
 * full size is wanted, requests the full image; ImageUpdate then loads it and raises imageUpdated.
 * Each new texture sets ImageSize, which reruns OnLayout to size the sprite for ImageMode.
 */
using System;
using System.IO;

using UnityEngine;

using Evrerel;
using Evrerel.Interface;
using Evrerel.StarWalk;
using Sprite = Evrerel.Interface.Sprite;

public class GalleryPicture : Control
{
	protected string imageId;
	public ScaleMode ImageMode;
	/// <summary>
	/// Used only by ASPECT_FILL_TO_FIT: 0 gives the fill layout and 1 gives the fit layout.
	/// </summary>
	public float modeProgress;
	
	private Vector2 imageSize;
	private Material dummyMaterial;
	private Material imageMaterial;
	
	public Sprite imageSprite;
	public Action<string> OnPictureClick;

	private bool isThumb = true;

	public GalleryPicture()
	{
	}
	
	public string ImageId
	{
		get
		{
			return imageId;
		}
		
		set
		{
			if (imageId != value)
			{
				imageId = value;
				
				// Drops the old picture at once, so a reused item does not keep showing the
				// previous image while the new one loads.
				ResetToDummy();

				if (imageId != null)
				{
					GalleryProvider.Instance.DownloadIfRequired(imageId, true, ThumbUpdate);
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
			if (isThumb != value)
			{
				isThumb = value;
				
				// Only switching to full size starts a download; switching back to thumbnail keeps
				// the current texture.
				if ((imageId != null) && (isThumb == false))
				{
					GalleryProvider.Instance.DownloadIfRequired(imageId, false, ImageUpdate);
				}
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
				OnLayout();
			}
		}
	}
	
	public Material DummyMaterial
	{
		get
		{
			return dummyMaterial;
		}
		
		set
		{
			if (dummyMaterial != value)
			{
				dummyMaterial = value;
				if ((dummyMaterial != null) && (dummyMaterial.mainTexture != null))
				{
					// Gives the dummy a size, so OnLayout can place it before any real image
					// arrives.
					ImageSize = GalleryProvider.DummyThumbSize;
				}
			}
		}
	}
	
	public Material ImageMaterial
	{
		get
		{
			return imageMaterial;
		}
		
		set
		{
			if (imageMaterial != value)
			{
				imageMaterial = value;
			}
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		ResetToDummy();
		
		// Covers an id that was assigned before Awake ran.
		if (imageId != null)
		{
			GalleryProvider.Instance.DownloadIfRequired(imageId, true, ThumbUpdate);
		}
	}
	
	private void ResetToDummy()
	{
		if ((imageSprite != null) && (DummyMaterial != null))
		{
			DestroyTexture();
			
			imageSprite.SetMaterial(DummyMaterial);
		}
	}
	
	public void DestroyTexture()
	{
		if (imageSprite != null)
		{
			MeshRenderer meshRenderer = imageSprite.gameObject.GetComponent<MeshRenderer>();
			// Only textures on the image material are destroyed. Matching by name prefix also
			// catches Unity's instanced copies and leaves the dummy texture alone.
			if ((meshRenderer != null) && (meshRenderer.material != null) && (meshRenderer.material.name.StartsWith(ImageMaterial.name)) && (meshRenderer.material.mainTexture != null))
			{
				Destroy(meshRenderer.material.mainTexture);
			}
		}
	}
	
	private void ImageUpdate(string tmp)
	{
		string imageFile = GalleryProvider.imagePath(tmp, false);
		if (File.Exists(imageFile))
		{
			TextureLoader.LoadTextureDirect("file://" + imageFile, (texture) =>
			                          {
				// The tmp == imageId check drops a load that finishes after the item was given
				// another id.
				if ((texture != null) && (imageSprite != null) && (tmp == imageId))
				{
					texture.wrapMode = TextureWrapMode.Clamp;

					if ((imageSprite.material == null) || ((imageSprite.material != null) && (ImageMaterial != null) && (!imageSprite.material.name.StartsWith(ImageMaterial.name))))
					{
						imageSprite.SetMaterial(ImageMaterial);
					}
					
					// Frees the previous image texture before replacing it.
					DestroyTexture();
					imageSprite.SetTexture(texture);
					ImageSize = new Vector2(texture.width, texture.height);

					if (imageUpdated != null)
					{
						imageUpdated();
					}
				}
			});
		}
	}
	
	private void ThumbUpdate(String tmp)
	{
		string imageFile = GalleryProvider.imagePath(tmp, true);
		if (File.Exists(imageFile))
		{
			TextureLoader.LoadTextureDirect("file://" + imageFile, (texture) =>
			                          {
				if ((texture != null) && (imageSprite != null) && (tmp == imageId))
				{
					texture.wrapMode = TextureWrapMode.Clamp;

					if ((imageSprite.material == null) || ((imageSprite.material != null) && (ImageMaterial != null) && (!imageSprite.material.name.StartsWith(ImageMaterial.name))))
					{
						imageSprite.SetMaterial(ImageMaterial);
					}
					
					imageSprite.SetTexture(texture);
					ImageSize = new Vector2(texture.width, texture.height);

					// The thumbnail is shown first, and the full image is requested only after it,
					// when full size is wanted.
					if (isThumb == false)
					{
						GalleryProvider.Instance.DownloadIfRequired(imageId, isThumb, ImageUpdate);
					}
				}
			});
		}
	}
	
	public event Action imageUpdated;
	
	public override void OnClick(Vector2 pos)
	{
		if (OnPictureClick != null)
		{
			OnPictureClick(imageId);
		}
	}
	
	public override void OnLayout()
	{
		// Without a material or a known size there is nothing to scale, so layout waits until
		// ImageSize is set.
		if ((imageSprite != null) && (imageSprite.material != null) && (imageSize != Vector2.zero))
		{
			switch (ImageMode)
			{
				case ScaleMode.SCALE_FILL:

					imageSprite.uv_size = Vector2.one;
					imageSprite.uv_left = 0.0f;
					imageSprite.uv_top = 0.0f;
					imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
					imageSprite.DesignSize = ImageSize / PixelScale;
					
					break;

				case ScaleMode.ASPECT_FILL:

					// For a 2000x1000 image in a 500x500 control: xCfs is 4, yCfs 2 and cfs 2,
					// giving uv_size (2, 1), uv_left 0.5, uv_top 0 and DesignSize (500, 500)
					// before PixelScale.
					float xCfs = imageSize.x / size.x;
					float yCfs = imageSize.y / size.y;
					float cfs = Math.Min(xCfs, yCfs);

					Vector2 asFillScale = new Vector2(xCfs / cfs, yCfs / cfs);
					
					imageSprite.uv_size = asFillScale;
					imageSprite.uv_left = (asFillScale.x - 1.0f) / 2.0f;
					imageSprite.uv_top = (asFillScale.y - 1.0f) / 2.0f;
					imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
					imageSprite.DesignSize = new Vector2(ImageSize.x / xCfs, ImageSize.y / yCfs) / PixelScale;

					break;

				case ScaleMode.ASPECT_FIT:
					
					// Divides by the larger ratio so the whole image fits: the same 2000x1000
					// image in a 500x500 control gets DesignSize (500, 250).
					float xCfit = imageSize.x / size.x;
					float yCfit = imageSize.y / size.y;
					float cfit = Math.Max(xCfit, yCfit);
					
					imageSprite.uv_size = Vector2.one;
					imageSprite.uv_left = 0.0f;
					imageSprite.uv_top = 0.0f;
					imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
					imageSprite.DesignSize = ImageSize / cfit / PixelScale;
					
					break;

				case ScaleMode.ASPECT_FILL_TO_FIT:
					
					float xScale = imageSize.x / size.x;
					float yScale = imageSize.y / size.y;
					float scale = Math.Min(xScale, yScale);
					float maxScale = Math.Max(xScale, yScale);

					// Blends fill into fit. With the same image, modeProgress 0 gives uv_size (2,
					// 1) and DesignSize (500, 500), and 1 gives uv_size (1, 1) and DesignSize
					// (500, 250).
					Vector2 originalScale = new Vector2(xScale / scale, yScale / scale);
					imageSprite.uv_size = originalScale + (Vector2.one - originalScale) * modeProgress;
					imageSprite.uv_left = (originalScale.x - 1.0f) / 2.0f * (1.0f - modeProgress);
					imageSprite.uv_top = (originalScale.y - 1.0f) / 2.0f * (1.0f - modeProgress);
					imageSprite.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
					imageSprite.DesignSize = new Vector2(ImageSize.x / (xScale + (maxScale - xScale) * modeProgress), ImageSize.y / (yScale + (maxScale - yScale) * modeProgress)) / PixelScale;
					
					break;
			}
			
			imageSprite.UpdateMesh();
		}
	}
}
