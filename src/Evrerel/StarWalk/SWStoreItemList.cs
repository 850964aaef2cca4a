/*
 * A list with exactly one item, the serialized description control. When the description asks for
 * a relayout, the list rebuilds its content and scrolls back to the top. On each orientation
 * change, and once in Awake, maxInset is set to the bottom safe-zone inset converted to interface
 * units.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class SWStoreItemList : ListControl
	{
		[SerializeField] SWStoreItemDescription description;

		override public void Awake()
		{
			base.Awake();
			description.OnRelayout = () =>
			{
				SimpleResetContent();
				ScrollToItem(0, 0);
			};
			Orientation.Instance.OrientationChanged += OrientationChanged;
			OrientationChanged();
		}

		void OnDestroy()
		{
			if(Orientation.HasInstance)
			{
				Orientation.Instance.OrientationChanged -= OrientationChanged;
			}
		}
		public void LoadData(StoreEntry se, bool plain)
		{
			description.LoadData(se, plain);
		}

		/// <summary>
		/// CreateItem returns the same description instance every time, so the list must never
		/// destroy it.
		/// </summary>
		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			return false;
		}

		public override int ItemCount(int section)
		{
			return 1;
		}

		public override float GetItemSpace(int section, int index)
		{
			return description.Space;
		}

		public override Control CreateItem(int section, int index)
		{
			return description;
		}

		void OrientationChanged()
		{
			// A bottom inset of 68 pixels with a PixelScale of 2 gives a maxInset of 34.
			maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
		}
	}
}
