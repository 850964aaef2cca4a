/*
 * Creates one bundle item from the prefab during Awake and loads it with the entry StoreProvider
 * returns for (0, -1, 0). It forwards the item's detail clicks as OnBundleDetailClicked and copies
 * the item's height on every layout.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class SWStoreBundlePage : Control
	{
		[SerializeField]
		GameObject prefab;

		SWStoreItemBundle storeItem;

		override public void Awake()
		{
			base.Awake();
			InitStoreItem();
		}
		
		void InitStoreItem()
		{
			storeItem = Utils.CreateComponent<SWStoreItemBundle>(prefab);
			storeItem.transform.parent = transform;
			storeItem.transform.localPosition = Vector3.zero;
			var se = StoreProvider.Instance.GetStoreItem(0,-1,0);
			storeItem.LoadData(se);
			// The event is read at click time, so handlers added after Awake still run.
			storeItem.OnDetailButtonClicked = () =>
			{
				OnBundleDetailClicked.Raise();
			};
		}

		override public void OnLayout()
		{
			base.OnLayout ();
			DesignSize.y = storeItem.DesignSize.y;
		}

		public event System.Action OnBundleDetailClicked;
	}
}
