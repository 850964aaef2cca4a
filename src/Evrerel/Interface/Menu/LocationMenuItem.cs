/*
 * Builds a list row that calls the controller's PlayClick and then performs the "OpenLocation"
 * action when either the row or its right-hand child button is clicked. Space returns the
 * controller's default row height, so Init must run first. Update rewrites the row's title and
 * comment from the controller's "Location" and "LocationComment" strings.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class LocationMenuItem : IMenuItem
	{
		IMenuController _controller;
		ListItem _control;

		public LocationMenuItem()
		{
		}

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_controller = controller;
			_control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent, true);

			Sprite sprite = null;
			// An exception while loading the icon sprite is swallowed, so the row simply has no
			// left icon.
			try
			{
				sprite = builder.CreateWithFullPath<Sprite>("Prefabs/Interface/Menu/Icons/Location", null, true);
			} catch{}
			if(sprite != null)
			{
				_control.Left = builder.CreateWithFullPath<Control>("Prefabs/Interface/Menu/Icons/Icon", null, true);
				// Passing false keeps the sprite's local transform, placing it inside the icon
				// control.
				sprite.transform.SetParent(_control.Left.transform, false);
			}

			Button buttonAccessory = builder.CreateWithFullPath<Button>("Prefabs/Interface/Buttons/ChildButton", null, true);
			_control.Right = buttonAccessory;
			buttonAccessory.OnButtonClick = (Button _) => {Click(controller);};

			_control.OnButtonClick = (Button _) => {Click(controller);};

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
			// Guards against an Update call arriving before Init has created the row.
			if(_control != null)
			{
				_control.Text = controller.GetString("Location");
				_control.Comment = controller.GetString("LocationComment");
			}
		}

		float IMenuItem.Space
		{
			get
			{
				return _controller.DefaultItemHeight;
			}
		}

		string IMenuItem.Name
		{
			get {return "Location";}
		}

		Control IMenuItem.Control
		{
			get {return _control;}
		}

		bool IMenuItem.IsEnabled
		{
			set{}
		}

		void Click(IMenuController controller)
		{
			controller.PlayClick();
			controller.PerformAction("OpenLocation", null);
		}
	}
}
