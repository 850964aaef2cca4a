/*
 * Loads the settings prefab named exactly _name, with no "Item" suffix, and binds its TabControl
 * to the controller string stored under that name. Selecting a tab calls PlayClick and stores the
 * selected CheckBox's GameObject name. Update selects the element matching the stored string.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class TabControlMenuItem : IMenuItem
	{
		Control _control;
		string _name;

		TabControl _tabControl;

		public TabControlMenuItem(string name)
		{
			_name = name;
		}

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Settings/" + _name, parent, true);
			_tabControl = _control.GetComponentInChildren<TabControl>();
			_tabControl.OnElementSelected += (TabControl who, CheckBox sender) => {
				controller.PlayClick();
				// The stored value is the GameObject name of the selected CheckBox, and Update
				// passes that same string back to SelectElement.
				controller.SetString(_name, sender.name);
			};
			_control.SetActive(false);
		}

		void IMenuItem.Open()
		{
		}

		void IMenuItem.Close()
		{
		}

		void IMenuItem.Update(IMenuController controller)
		{
			if(_tabControl != null) {
				_tabControl.SelectElement(controller.GetString(_name));
			}
		}

		float IMenuItem.Space
		{
			get
			{
				// The height comes from the prefab's design size, not from the controller's
				// default height.
				return _control.DesignSize.y;
			}
		}

		string IMenuItem.Name
		{
			get {return _name;}
		}

		Control IMenuItem.Control
		{
			get {return _control;}
		}

		bool IMenuItem.IsEnabled
		{
			set{}
		}
	}
}
