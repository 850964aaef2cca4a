/*
 * Loads the settings prefab "<name>Item" and binds its Slider to the controller's float stored
 * under the same name. Slider movement writes through SetFloat, and Update pulls the stored float
 * back into the slider. Space always returns the default row height, regardless of the enabled
 * state.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class SliderMenuItem : IMenuItem
	{
		IMenuController _controller;
		protected Control _control;
		string _name;

		Slider _slider;

		public SliderMenuItem(string name)
		{
			_name = name;
		}

		public virtual void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_controller = controller;
			_control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Settings/" + _name + "Item", parent, true);
			_slider = _control.GetComponentInChildren<Slider>();
			// Assignment replaces any existing OnChanged handler. A change with isMoving false
			// also performs "SliderStopped", while the end of a slide performs "SliderEnded".
			_slider.OnChanged = (Slider who, float progress, bool isMoving) => {
				controller.SetFloat(_name, progress);
				if(!isMoving)
				{
					controller.PerformAction("SliderStopped", _name);
				}
			};
			_slider.OnSlideEnd = (Slider who) => {
				controller.PerformAction("SliderEnded", _name);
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
			if(_slider != null) {
				// The controller's value overwrites the slider on every Update.
				_slider.Progress = controller.GetFloat(_name);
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
