/*
 * Shows the current tab's store entries as a two-column grid. Each list item is a row Control
 * holding up to two instantiated item prefabs, with entries taken from StoreProvider by tab,
 * section and position. Sizes come from this list's width and the spacing fields. Item clicks are
 * forwarded through OnStoreItemClicked.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class SWStoreList : StoreList 
	{
		[SerializeField] GameObject storeItemPrefab;
		public float X_SPACE;
		public float Y_SPACE;
		public float Y_BORDER_SPACE;

		int ItemsInRow
		{
			get { return 2; }
		}

		float ItemWidth
		{
			// A width of 700 with X_SPACE 20 gives items 340 wide.
			get { return (this.size.x - X_SPACE) / 2.0f; }
		}

		float ItemHeight
		{
			// Height also derives from the list width: width 700, Y_SPACE 20 and Y_BORDER_SPACE 10
			// give (700 − 20 − 20) / 2 = 330.
			get { return (this.size.x - Y_SPACE - 2 *  Y_BORDER_SPACE) / 2.0f; }
		}

		public float TotalHeight
		{
			get
			{
				return ItemCount(0) * GetItemSpace(0, 0);
			}
		}
		public override int ItemCount(int section)
		{
			if (ItemsInRow == 0)
				return 0;
			// Rounds up, so 5 entries give (5 + 1) / 2 = 3 rows, the last holding one item.
			return (StoreProvider.Instance.GetItemsCount(tabIndex, section) + ItemsInRow - 1) / ItemsInRow;
		}

		public override float GetItemSpace(int section, int index)
		{
			return ItemHeight + Y_SPACE;
		}

		public override Control CreateItem(int section, int index)
		{
			var rowObj = new GameObject();
			var result = rowObj.AddComponent<Control>();	
			rowObj.transform.parent = this.gameObject.transform;

			result.Anchor = new Control.anchor[] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
			result.DesignSize.y = ItemHeight + Y_SPACE;
			rowObj.name = "Row " + index;

			// With width 700 and X_SPACE 20, leftSpace is (700 − 2 × 360) / 2 = −10. p then starts
			// at 0, which places the columns at 0 and 360.
			float leftSpace = (this.size.x - ItemsInRow * (ItemWidth + X_SPACE)) / 2.0f;
			float itemStep = ItemWidth + X_SPACE;
			float p = leftSpace + X_SPACE / 2;

			for (int i = 0; i < ItemsInRow; ++i)
			{
				StoreEntry se = null;
				se = StoreProvider.Instance.GetStoreItem(tabIndex, section, ItemsInRow * index + i);
				// A missing entry ends the row early, which leaves a short last row.
				if (se == null)
					break;
				GameObject storeItem = GameObject.Instantiate(storeItemPrefab);
				storeItem.transform.parent = rowObj.transform;
				
				var item = storeItem.GetComponent<Control>();
				storeItem.name = "Col " + i + " (" + se.storeIDs[se.activeStoreIDIndex] + ")";
				item.Anchor = new Control.anchor[2];
				item.DesignSize.x = ItemWidth;
				item.BorderMin.x = p;
				p += itemStep;
				
				item.DesignSize.y = ItemHeight;
				// Half the vertical gap sits above each item, so adjacent rows are Y_SPACE apart.
				item.BorderMin.y = Y_SPACE / 2.0f;

				UIUtils.ChangeStyleRecursively(storeItem.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

				var b = item.GetComponent<StoreItemSimple>();
				b.LoadData(se, false, x => OnStoreItemClicked.Raise(x));
			}

			return result;
		}

		public event System.Action<StoreEntry> OnStoreItemClicked;
	}
}
