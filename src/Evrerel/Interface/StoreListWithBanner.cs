/*
 * Grid of StoreItemSimple cells sized from the screen, where an optional banner entry, fetched
 * with section -1, spans the first two slots of row 0. ItemCount counts the banner as two entries
 * and CreateItem shifts later entry indices back by 2 to match. Column count, cell width and cell
 * height are recomputed from Screen and PixelScale on every read, and TotalHeight multiplies row
 * count by row height.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreListWithBanner : StoreList
	{
		public float X_SPACE;
		public float Y_SPACE;
		public float Y_BORDER_SPACE;
		private Vector2 cellSize = Vector2.zero;

		public StoreListWithBanner() {}

		public void CalculateCellSize()
		{
			cellSize.x = ItemWidth;
			cellSize.y = ItemHeight;
		}
		
		public override int ItemCount(int section)
		{
			
			if (ItemsInRow == 0)
			{
				return 0;
			}
			
			int count = StoreProvider.Instance.GetItemsCount(tabIndex, section);
			
			// E.g. a banner plus 5 entries, 3 per row: (2 + 5 + 2)/3 = 3 rows.
			int all = (HasBanner ? 2 : 0) + count;
			int rows = (all + ItemsInRow - 1)/ItemsInRow;
			
			return rows;
		}

		public float TotalHeight
		{
			get
			{
				return ItemCount(0) * GetItemSpace(0,0);
			}
		}

		bool HasBanner
		{
			get
			{
				return StoreProvider.Instance.GetStoreItem(tabIndex, -1, 0) != null;
			}
		}

		public override Control CreateItem(int section, int index)
		{
			GameObject rowObject = new GameObject();
			Control row = rowObject.AddComponent<Control>();
			rowObject.transform.parent = this.gameObject.transform;
			row.Anchor = new [] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
			row.DesignSize.y = ItemHeight + Y_SPACE;
			rowObject.name = "Row " + index;
			
			string itemPrefabPath = "Prefabs/Interface/Store/StoreItemSimple";
			GameObject itemPrefab = (GameObject) Resources.Load( itemPrefabPath );

			// Leftover width is split evenly on both sides to center the grid, and each cell
			// starts X_SPACE/2 into its step.
			float extraSpace = (size.x - ItemsInRow*(ItemWidth + X_SPACE))/2;
			float itemStep = ItemWidth + X_SPACE;
			float currX = extraSpace + X_SPACE/2;
			for(int i = 0; i < ItemsInRow; ++i)
			{
				StoreEntry item = null;
				bool isBanner = false;
				if (HasBanner)
				{
					if (index == 0 && i == 0)
					{
						item = StoreProvider.Instance.GetStoreItem(tabIndex, -1, 0);
						isBanner = true;
					}
					else
					{
						// Subtracting 2 skips the banner's two slots: with 3 per row, row 0 col 2
						// gets entry 0 and row 1 col 0 gets 3 + 0 - 2 = 1.
						item = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow*index + i - 2);
					}
				}
				else
				{
					item = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow*index + i);
				}

				if (item == null)
				{
					break;
				}
					
				GameObject cellObject = (GameObject) GameObject.Instantiate( itemPrefab );
				cellObject.transform.parent = rowObject.transform;
				Control cell = cellObject.GetComponent<Control>();
				cellObject.name = "Col " + i + " (" + item.storeIDs[item.activeStoreIDIndex] + ")";
				cell.Anchor = new anchor[2];
				// The banner spans two cells plus the gap between them, so currX moves two steps
				// for it.
				cell.DesignSize.x = isBanner ? 2*ItemWidth + X_SPACE : ItemWidth;
				cell.BorderMin.x = currX;
				if (isBanner)
				{
					currX += itemStep;
				}
				currX += itemStep;
				cell.DesignSize.y = ItemHeight;
				cell.BorderMin.y = Y_SPACE/2;
				UIUtils.ChangeStyleRecursively(cellObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				
				StoreItemSimple itemObject = cell.GetComponent<StoreItemSimple>();
				
				itemObject.LoadData(item, isBanner);

				if (isBanner)
				{
					// Skips the column the banner covers.
					++i;
				}
			}
			
			return row;
		}

		public override float GetItemSpace(int section, int index)
		{
			return ItemHeight + Y_SPACE;
		}
		public int ItemsInRow 
		{
			get {
				// Columns that fit the screen width in layout units, at least 2.
				float screenWidth = (Screen.width / PixelScale) - X_SPACE;
				float itemStepX = ItemWidth + X_SPACE;

				float remainder = screenWidth / itemStepX;
				int result = (int)remainder;

				return Mathf.Max(result, 2);
			}
		}

		public float ItemWidth
		{
			get
			{
				float minSide = Mathf.Min(Screen.width, Screen.height);
				float maxSide = Mathf.Max(Screen.width, Screen.height);
				// An aspect of 3:4 or squarer counts as tablet: three cells across the long side,
				// else two across the short side, e.g. 1080 px at PixelScale 2 with X_SPACE 10
				// gives (540 - 30)/2 = 255.
				bool isTablet = minSide/maxSide >= 0.75f;

				if (isTablet)
				{
					return (Mathf.Max(Screen.width, Screen.height) / PixelScale - 4*X_SPACE)/3;
				}
				return (Mathf.Min(Screen.width, Screen.height) / PixelScale - 3*X_SPACE)/2;
			}
		}
			
		public float ItemHeight
		{
			get
			{
				float minSide = Mathf.Min(Screen.width, Screen.height);
				float maxSide = Mathf.Max(Screen.width, Screen.height);
				bool isTablet = minSide/maxSide >= 0.75f;
				
				if (isTablet)
				{
					return (Mathf.Max(Screen.width, Screen.height) / PixelScale - 2*Y_SPACE - 2*Y_BORDER_SPACE)/3;
				}
				return (Mathf.Min(Screen.width, Screen.height) / PixelScale - Y_SPACE - 2*Y_BORDER_SPACE)/2;
			}
		}
	}
}
