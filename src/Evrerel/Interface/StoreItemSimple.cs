using System;

namespace Evrerel.Interface
{
	/// <summary>
	/// A store cell whose tap goes to the given handler instead of the StoreView above it.
	/// </summary>
	public class StoreItemSimple : StoreItem
	{
		public void LoadData(StoreEntry data, bool isBanner, Action<StoreEntry> clicked = null)
		{
			LoadData(data);
			if (clicked != null)
				this.GetChildRecursively<Button>("StoreItemButton").OnButtonClick = who => clicked(data);
		}
	}
}
