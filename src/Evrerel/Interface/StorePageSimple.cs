/*
 * Pushes a StoreListWithBanner down by half the screen height its rows leave free, minus
 * Y_BORDER_SPACE, never below 0.
 */
using UnityEngine;

namespace Evrerel.Interface
{	
	public class StorePageSimple : StorePage
	{	
		public StorePageSimple() {}

		public override void Awake()
		{
			base.Awake();
		}

		protected override void SetListLayout()
		{
			storeList.BorderMax.y = 0;
			storeListClippingPanel.BorderMax.y = storeList.BorderMax.y - 4;
			StoreListWithBanner list = storeList as StoreListWithBanner;
			storeList.BorderMax.y = Mathf.Max((Screen.height/PixelScale - list.TotalHeight)/2 - list.Y_BORDER_SPACE, 0);
		}
	}
}
