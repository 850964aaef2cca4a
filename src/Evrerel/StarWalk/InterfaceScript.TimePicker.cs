using Evrerel.Interface.Menu;

namespace Evrerel.StarWalk
{
	// The calendar that the menu's custom time item opens in place of the menu.
	public partial class InterfaceScript
	{
		partial void RegisterTimePickerPanels()
		{
			panelManager.RegisterPanel<NewTimePickView>("Menu/NewTimePickView");
		}

		partial void OpenTimePicker()
		{
			panelManager.Close<NewMenuView>();
			panelManager.Open<NewTimePickView>();
		}
	}
}
