using Evrerel.Interface.Menu;
using Evrerel.LocationService;

namespace Evrerel.StarWalk
{
	// The location screen that the menu's location item opens, and the device's place asked for
	// as the program starts.
	public partial class InterfaceScript
	{
		/// <summary>
		/// While the observer stands "here", the device's fix moves it there.
		/// </summary>
		void RequestLocation()
		{
			LocationManager.Instance.OnLocationUpdated += location => { if (States.isHere) SkyCore.navigator.GetObserver().CurrentLocation = location; };
			LocationManager.Instance.RequestLocation();
		}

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
