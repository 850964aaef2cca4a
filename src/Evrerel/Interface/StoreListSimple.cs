/*
 * Shows a tab's store entries in rows of one or two StoreItem cells, each row built on demand.
 * ItemCount reports rows, not entries, and CreateItem maps row index and column back to entry
 * index as ItemsInRow*index + i.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreListSimple : StoreList
	{
		public StoreListSimple() {}
		
		public override int ItemCount(int section)
		{
			int count = StoreProvider.Instance.GetItemsCount(tabIndex, section);
			
			int all = count;
			// Ceiling division: 5 entries two per row give (5 + 1)/2 = 3 rows.
			int rows = (all + ItemsInRow - 1) / ItemsInRow;

			return rows;
		}
			
		public virtual int ItemsInRow 
		{
			get {
				// Row width over four row heights, rounded and clamped to 1..2; e.g. width 500
				// with row space 78 gives 500/312 + 0.5 = 2.1, so 2.
				return Mathf.Min(Mathf.Max(1, (int) (this.size.x/(4*GetItemSpace(0,0)) + 0.5f )), 2);
			}
		}
		
		public override float GetItemSpace(int section, int index)
		{
			return (StoreHelper.IsTablet ? StoreItem.ITEM_BACKGROUND_HEIGHT_TABLET : StoreItem.ITEM_BACKGROUND_HEIGHT_PHONE) + StoreItem.ITEM_BACKGROUND_BORDER*2;
		}
		
		public override Control CreateItem(int section, int index)
		{
			GameObject rowObject = new GameObject();
			Control row = rowObject.AddComponent<Control>();
			
			rowObject.transform.parent = this.gameObject.transform;
			
			row.Anchor = new [] { anchor.BOTH_SIDE, anchor.MAX_SIDE };

			rowObject.name = "Row " + index;

			string itemPrefabPath = "Prefabs/Interface/Store/StoreItem";
			GameObject itemPrefab = (GameObject) Resources.Load( itemPrefabPath );

			// Cells split the row evenly; the last row stops at the first missing entry and may be
			// partly filled.
			float itemWidth = this.size.x/ItemsInRow;
			for(int i = 0; i < ItemsInRow; ++i)
			{
				StoreEntry item = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow*index + i);
				if (item == null)
				{
					break;
				}
					
				GameObject cellObject = (GameObject) GameObject.Instantiate( itemPrefab );
				cellObject.transform.parent = rowObject.transform;
				Control cell = cellObject.GetComponent<Control>();
				cellObject.name = "Col " + i + " (" + item.storeIDs[item.activeStoreIDIndex] + ")";

				cell.Anchor = new [] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
				cell.DesignSize.x = itemWidth;
				cell.BorderMin.x = i*itemWidth;

				StoreItem itemObject = cell.GetComponent<StoreItem>();
				
				itemObject.LoadData(item);				
				
				// Styles are applied after LoadData has filled the cell.
				UIUtils.ChangeStyleRecursively(cellObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			}

			return row;
		}
	}
}
