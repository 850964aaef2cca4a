/*
 * Scrolling grid of video thumbnails in one section, built from SWKVideosProvider. Each list item
 * is a row of one to three SWKVideoItemView cells. A change of size updates the shared cell
 * padding and the bottom inset, then rebuilds the rows. Loaded thumbnails are cached by item name;
 * the list owns them and destroys them in UnloadAssets. Each layout also updates the bottom fade
 * of the clipping panel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evrerel.Interface
{
	public class SWKVideosList : ListControl
	{
		[SerializeField] private SWKVideosView _swkVideosView;

		private Dictionary<string, Texture2D> _thumbImageMap = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Nullable, so the first layout records the size without a reload.
		/// </summary>
		private Vector2? _prevSize = null;

		public override void OnLayout()
		{
			// no need to convert px to design size to compare against previous value
			Vector2 screenSize = get_size();

			if (_prevSize != screenSize)
			{
				// The padding is set before the reload so the new rows' heights use it.
				SWKVideoItemView.XPadding = _swkVideosView.IsPortrait ? 1f : SWKVideoItemView.BaseXPadding;
				// Divided by PixelScale to turn the safe-zone bottom inset into design units.
				maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;

				if (_prevSize.HasValue)
				{
					ReloadData();
				}

				_prevSize = screenSize;
			}

			UpdateFade();
			base.OnLayout();
		}

		public override int SectionCount()
		{
			return 1;
		}

		public override int ItemCount(int section)
		{
			// Rounds the row count up: 7 items at 3 per row give (7+2)/3 = 3 rows.
			return (SWKVideosProvider.Instance.Items != null) ? (SWKVideosProvider.Instance.Items.Count + ItemsInRow - 1) / ItemsInRow : 0;
		}

		public virtual int ItemsInRow
		{
			get
			{
				Vector2 size = _swkVideosView.size;

				// A zero height would divide by zero, so one column is used.
				if (Mathf.Abs(size.y) <= float.Epsilon)
				{
					return 1;
				}

				// Rounds (12*w/h + 5)/7 and clamps it to 1..3. Example: 1080x1920 gives (6.75+5)/7
				// + 0.5, which is 2, while 1920x1080 gives 4, clamped to 3.
				int itemsInRow = (int)(((12 * size.x / size.y) + 5) / 7 + 0.5f);
				return Mathf.Max(1, Mathf.Min(3, itemsInRow));
			}
		}

		public override float GetItemSpace(int section, int index)
		{
			float screenWidth = size.x;

			if (screenWidth == 0)
			{
				return 0;
			}

			// Every row has the same height, taken from the width of one column.
			return SWKVideoItemView.CalcItemHeight(screenWidth / ItemsInRow);
		}

		public override Control CreateItem(int section, int index)
		{
			//create container
			GameObject item_go = new GameObject();
			Control item = item_go.AddComponent<Control>();
			item_go.transform.parent = gameObject.transform;
			item.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };
			item_go.name = "Row " + index;

			//item prefab
			string path = "Prefabs/Interface/SWKVideos/SWKVideoItemView";
			GameObject itemPrefab = (GameObject)Resources.Load(path);

			int itemsInRow = ItemsInRow;
			float picWidth = size.x / itemsInRow;

			for (int i = 0; i < itemsInRow; i++)
			{
				int videoItemIndex = itemsInRow * index + i;

				// Stops at the last item, so the final row may be partial.
				if (SWKVideosProvider.Instance.Items != null && videoItemIndex >= SWKVideosProvider.Instance.Items.Count)
				{
					break;
				}

				SWKVideoItem videoItem = SWKVideosProvider.Instance.Items[videoItemIndex];

				GameObject go = Instantiate(itemPrefab);
				go.transform.parent = item_go.transform;
				SWKVideoItemView subitem = go.GetComponent<SWKVideoItemView>();
				go.name = videoItem.Name;
				subitem.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE };
				subitem.DesignSize.x = picWidth;
				subitem.BorderMin.x = i * picWidth;
				subitem.SWKVideosView = _swkVideosView;
				subitem.VideoItem = videoItem;

				// Items whose index is at or past the manager's unlock count are locked; with a
				// count of 4, indices 0 to 3 stay open.
				subitem.IsLocked = videoItemIndex >= SWKVideosManager.Instance.ShouldUnlockFirstNVideoItems();
				go.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

				//set thumbnail if already loaded, otherwise start loading it
				Texture2D cachedTex = null;

				// A cached texture is applied at once, with no reload.
				if (_thumbImageMap.TryGetValue(videoItem.Name, out cachedTex))
				{
					subitem.ApplyImage(cachedTex);
				}
				else
				{
					SWKVideosProvider.Instance.GetThumbImageAsync(videoItem, tex =>
					{
						// A destroyed GameObject compares as false in Unity, so a callback for a
						// row that was rebuilt is ignored.
						if (!item_go)
						{
							return;
						}

						if (tex == null)
						{
							Debug.LogError("SWKVideosList.CreateItem: Thumb image is not loaded: " + videoItem.Name + " " + videoItem.ThumbImageUrl);
							return;
						}

						// Only successful loads are cached; after a failure the cell keeps its
						// wheel.
						_thumbImageMap[videoItem.Name] = tex;
						subitem.ApplyImage(tex);
					});
				}
			}

			return item;
		}

		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			return true;
		}

		public void ReloadData()
		{
			ResetContent();
			ScrollToItem(0);
		}

		public void UnloadAssets()
		{
			// Rows are reset before the cached textures are destroyed and the cache cleared; later
			// rows load their thumbnails from the provider again.
			ResetContent();
			ScrollToItem(0);

			foreach (KeyValuePair<string, Texture2D> item in _thumbImageMap)
			{
				Destroy(item.Value);
			}

			_thumbImageMap.Clear();
		}

		public void UpdateFade()
		{
			FadeClippingPanel c = clippingPanel as FadeClippingPanel;

			if (c == null)
			{
				return;
			}

			// Scales the fade by how much of the last row lies below the bottom. Example: a row
			// 130 high with realY 65 gives val 0.5 and a fade of 130*0.7*0.5 = 45.5; when that row
			// does not exist the fade is full.
			int count = ItemCount(0);
			Control lastVisibleItem = GetItem(0, count - 1);
			float val = 1;

			if (lastVisibleItem != null)
			{
				float realY = size.y - lastVisibleItem.BorderMax.y;
				val = 1f - Mathf.Max(0, realY) / lastVisibleItem.size.y;
			}

			c.bottomFade = GetItemSpace(0, 0) * 0.7f * val;
		}
	}
}
