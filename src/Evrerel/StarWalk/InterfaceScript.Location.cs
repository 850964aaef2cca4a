using Evrerel.Interface.Menu;

namespace Evrerel.StarWalk
{
	// The location screen that the menu's location item opens.
	public partial class InterfaceScript
	{
		partial void RegisterLocationPanels()
		{
			panelManager.RegisterPanel<LocationListPanel>("Menu/LocationListPanel");
		}

		partial void PerformOtherAction(string name, string parameter)
		{
			if (name == "OpenLocation")
				panelManager.Open<LocationListPanel>();
		}
	}
}
