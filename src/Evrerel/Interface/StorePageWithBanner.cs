/*
 * Page with a fixed-height banner StoreItem above its list; the list is offset by the banner's
 * height, and each reload rebinds the banner to the tab's section -1 entry before refreshing the
 * list.
 */
using UnityEngine;

namespace Evrerel.Interface
{	
	public class StorePageWithBanner : StorePage
	{
		private const float BANNER_BACKGROUND_HEIGHT_PHONE = 116;
		private const float BANNER_BACKGROUND_HEIGHT_TABLET = 170;

		private const float BANNER_BACKGROUND_BORDER = 4;

		private StoreItem banner;
		private int _tabIndex;
		
		public StorePageWithBanner() {}
		
		public override void Awake()
		{
			// Created before base.Awake because SetListLayout, called from there, reads the
			// banner's height.
			GameObject bannerObject = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StoreItemBanner"));
			bannerObject.transform.parent = transform;
			banner = bannerObject.GetComponent<StoreItem>();
			banner.DesignSize.y = (StoreHelper.IsTablet ? BANNER_BACKGROUND_HEIGHT_TABLET : BANNER_BACKGROUND_HEIGHT_PHONE) + BANNER_BACKGROUND_BORDER*2;
			
			base.Awake();
		}

		protected override void SetListLayout()
		{
			storeList.BorderMax.y = banner.DesignSize.y;
			storeListClippingPanel.BorderMax.y = storeList.BorderMax.y - 4;
		}

		protected override void ReloadData()
		{
			StoreEntry se = StoreProvider.Instance.GetStoreItem(_tabIndex, -1, 0);
			banner.LoadData(se);
			base.ReloadData();
		}

		public int TabIndex
		{
			get
			{
				return _tabIndex;
			}
			set
			{
				// Setting the same tab does nothing; a new tab is passed to the list and reloads
				// the page.
				if (_tabIndex == value)
				{
					return;
				}

				_tabIndex = value;

				if (storeList != null)
				{
					storeList.tabIndex = _tabIndex;
				}

				ReloadData();
			}
		}
	}
}
