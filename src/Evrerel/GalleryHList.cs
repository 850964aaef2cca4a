/*
 * Builds a horizontal strip of gallery thumbnails, one item per entry in
 * infoProvider.galleryDescription. CreateItem makes each item a container holding a "thumb" sprite
 * with a full-size button child. Each item shows the dummy texture at first and loads its
 * thumbnail file asynchronously if the file exists. A click opens the big gallery at that index
 * through the InfoView object. ThumbUpdate reloads one item's texture once its thumbnail file is
 * available.
 */
using System;
using System.IO;
using UnityEngine;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel
{
	namespace StarWalk
	{
		public class GalleryHList : ListControl
		{
			public InfoProvider infoProvider;
			private Texture2D dummyTex;

			public GalleryHList()
			{
			}
			
			public override void Awake()
			{
				base.Awake();
				// Placeholder texture that each new item shows until its thumbnail loads.
				dummyTex = (Texture2D)Resources.Load(GalleryProvider.dummyResourcePath(true));
			}

			public override int ItemCount(int section)
			{
				return infoProvider.galleryDescription.Count;
			}
			
			public override Control CreateItem(int section, int index)
			{
				int imageIndex = index;
				string imageId = infoProvider.galleryDescription[index].id;
				
				string imageFile = GalleryProvider.imagePath(imageId, true);

				GameObject container = new GameObject();
				Control ic = container.AddComponent<Control>();
				container.transform.parent = gameObject.transform;
				
				GameObject s = new GameObject(); 
				// ThumbUpdate finds the sprite by this name, so it must stay "thumb".
				s.name = "thumb";
				Sprite i = s.AddComponent<Sprite>();
				s.transform.parent = container.transform;
				
				GameObject b = new GameObject(); 
				b.name = "button" + imageIndex;
				Button btn = b.AddComponent<Button>();

				// Set before parenting; Unity keeps the world position when the parent changes.
				btn.transform.position = new Vector3(0.0f, 0.0f, -5.0f);
				btn.transform.parent = s.transform;
				
				// A copied material for each item, so setting one item's texture does not change
				// the others.
				Material m = (Material)Instantiate(Resources.Load("Materials/SimpleColored"));
				
				i.SetMaterial(m);
				i.SetTexture(dummyTex);

				if (File.Exists(imageFile))
				{
					TextureLoader.LoadTexture(imageFile, (texture) =>
					                          {
						if (texture != null)
						{
							i.SetTexture(texture);
						}
					});
				}
				else
				{
					Debug.Log("File not exists: " + imageFile);
				}
				
				i.uv_width = 1.0f;
				i.uv_height = 1.0f;
				i.uv_size = Vector2.one;
				i.Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
				i.DesignSize = GalleryProvider.ThumbSize;

				btn.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
				btn.MouseControl = true;
				btn.OnButtonClick = (Button who) =>
				{
					Debug.Log("Button clicked " + imageId);
					
					GameObject ci = GameObject.Find("InfoView");
					if (ci != null)
					{
						InfoView iv = ci.GetComponent<InfoView>();
						iv.ShowBigGallery(imageIndex);
					}
				};

				return ic;
			}
			
			public override float GetItemSpace(int section, int index)
			{
				// Each item takes the thumbnail width plus a gap of 4 units.
				return GalleryProvider.ThumbSize.x + 4.0f;
			}
			
			public override void OnItemClick(int section, int index)
			{
			}

			public void ThumbUpdate(string imageId)
			{
				// FindIndex gives -1 for an unknown id, which the check below rejects. An item
				// that has not been created yet gives a null control and is skipped.
				int index = infoProvider.galleryDescription.FindIndex(gpd => gpd.id == imageId);
				if ((index < 0) || (index >= infoProvider.galleryDescription.Count))
				{
					return;
				}

				Control control = GetItem(0, index);
				if (control != null)
				{
					GameObject gi = control.gameObject;
					Sprite i = gi.transform.Find("thumb").GetComponent<Sprite>();

					string imageFile = GalleryProvider.imagePath(imageId, true);
					if (File.Exists(imageFile))
					{
						TextureLoader.LoadTexture(imageFile, (texture) =>
						                          {
							if (texture != null)
							{
								i.SetTexture(texture);
							}
						});
					}
				}
			}

			public override void OnLayout()
			{
				base.OnLayout();

				// When all items fit, the list is centered and narrowed to their total space, for
				// example 300 inside a view 500 wide; otherwise it stretches to both sides.
				if (size.x >= TotalSpace)
				{
					Anchor[0] = anchor.CENTER;
					DesignSize.x = TotalSpace;
				}
				else
				{
					Anchor[0] = anchor.BOTH_SIDE;
				}
			}
		}
	}
}
