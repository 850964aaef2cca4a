using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	/// <summary>
	/// The store page: the bundle card above the content page, whose list and item details fade
	/// into each other. The card's detail button opens the bundle's details.
	/// </summary>
	public class SWStorePage : Control
	{
		[SerializeField] SWStoreBundlePage bundlePage;
		[SerializeField] SWStoreContentPage contentPage;

		public override void Awake()
		{
			base.Awake();
			bundlePage.OnBundleDetailClicked += () => ShowItem(StoreProvider.Instance.GetStoreItem(0, -1, 0), true);
		}

		public bool IsItemOpened { get { return contentPage.IsItemOpened; } }

		public bool IsAnimating { get { return contentPage.IsAnimating; } }

		public void ShowItem(StoreEntry se, bool animated)
		{
			contentPage.ShowItem(se, false, animated);
		}

		public void ShowList(bool animated = true)
		{
			contentPage.ShowList(animated);
		}
	}
}
