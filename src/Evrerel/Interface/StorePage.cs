/*
 * Base page holding a StoreList inside a ClippingPanel, finding either by child name when not
 * assigned in the inspector. Subclasses place the list in SetListLayout, which runs from Awake and
 * again whenever the page size changes. ReloadData clears the list and scrolls to its top, at
 * Start or through ExternalReloadData.
 */
using UnityEngine;

namespace Evrerel.Interface
{	
	public class StorePage : Control
	{
		[SerializeField]
		protected StoreList storeList;

		[SerializeField]
		protected ClippingPanel storeListClippingPanel;

		protected Vector2 prevSize = Vector2.zero;

		public StorePage() {}
		
		public override void Awake()
		{
			// Resolved before SetListLayout runs, since the overrides use both references.
			if (storeList == null)
			{
				storeList = transform.Find("StoreList").GetComponent<StoreList>();
			}

			if (storeListClippingPanel == null)
			{
				storeListClippingPanel = transform.Find("StoreListClippingPanel").GetComponent<ClippingPanel>();
			}
			
			base.Awake();
			
			SetListLayout();
		}

		protected virtual void SetListLayout()
		{}
		
		protected virtual void ReloadData()
		{	
			storeList.ResetContent();
			storeList.ScrollToItem(0, 0, false);
		}

		public void ExternalReloadData()
		{
			ReloadData();
		}

		private void Start()
		{
			ReloadData();
		}

		public override void OnLayout()
		{
			base.OnLayout();
			Vector2 newSize = this.size;
			// Re-lays out the list only when the page size actually changed.
			if (prevSize != newSize)
			{
				SetListLayout();
				prevSize = newSize;
			}
		}
	}
}
