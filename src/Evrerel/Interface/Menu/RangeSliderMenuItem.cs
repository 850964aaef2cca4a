/*
 * Loads a settings prefab named after the item and binds the RangeSlider inside it to the
 * controller's float range stored under the same name. Slider changes write the range back through
 * SetFloatRange, and Update pushes the stored range into the slider. Space depends on both the
 * enabled flag and the height option chosen in the constructor.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class RangeSliderMenuItem : IMenuItem
	{
		IMenuController _controller;
		bool _isEnabled;
		protected Control _control;
		string _name;
		bool _usePrefabHeight;
		float _prefabHeight;

		RangeSlider _slider;

		public RangeSliderMenuItem(string name, bool usePrefabHeight = false)
		{
			_name = name;
			_usePrefabHeight = usePrefabHeight;
		}

		public virtual void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_controller = controller;
			// The prefab path appends "Item" to the name, so a name X loads
			// Prefabs/Interface/Settings/XItem.
			_control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Settings/" + _name + "Item", parent, true);
			// The prefab's design height is recorded here so that Space can use it when
			// usePrefabHeight is set.
			_prefabHeight = _control.DesignSize.y;
			_slider = _control.GetComponentInChildren<RangeSlider>();
			// Every change writes the range. A change reported with isMoving false also performs
			// "RangeSliderStopped", which is separate from the "RangeSliderEnded" action sent by
			// OnSlideEnd.
			_slider.OnChanged += delegate(RangeSlider who, FloatRange progress, bool isMoving) {
				controller.SetFloatRange(_name, progress);
				if(!isMoving)
				{
					controller.PerformAction("RangeSliderStopped", _name);
				}
			};
			_slider.OnSlideEnd = delegate(RangeSlider who) {
				controller.PerformAction("RangeSliderEnded", _name);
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
				// Each Update overwrites the slider with the controller's stored range, so a value
				// changed elsewhere shows up here.
				_slider.Progress = controller.GetFloatRange(_name);
			}
		}

		float IMenuItem.Space
		{
			get
			{
				// A disabled item takes no space; otherwise it uses either the recorded prefab
				// height or the controller's default height.
				return _isEnabled ? (_usePrefabHeight? _prefabHeight : _controller.DefaultItemHeight) : 0f;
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
			set{ _isEnabled = value; }
		}
	}
}
