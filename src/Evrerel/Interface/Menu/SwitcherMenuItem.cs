/*
 * Shows a localized on/off switcher row bound to the controller boolean named _name. There are two
 * variants: an enabled row built in Init and a disabled-style row built on first use. The
 * IsEnabled setter picks which variant CurrentItem returns, and Control, Update and Space all act
 * on that variant. Toggling the switcher calls PlayClick and writes the boolean; Update copies the
 * boolean back into the switcher when the two differ.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class SwitcherMenuItem : IMenuItem
	{
		bool _isEnabled;
		ListItem _enabledItem;
		ListItem _disabledItem;

		string _text, _name, _comment;
		IMenuController _controller;

		public SwitcherMenuItem(string text, string name, string comment)
		{
			_text = text;
			_name = name;
			_comment = comment;
		}

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_controller = controller;
			_enabledItem = Create(controller, builder, parent, true);
		}

		ListItem Create(IMenuController controller, IMenuBuilder builder, Transform parent, bool isEnabled)
		{
			// Both the prefab choice and the builder's third argument follow isEnabled.
			ListItem item = builder.CreateWithFullPath<ListItem>(isEnabled ? "Prefabs/Interface/ListItem" : "Prefabs/Interface/ListItemDisabled", parent, isEnabled);
			item.Text = Localization.Localize(_text, MenuUtils.LocalizationTag);
			item.MouseControl = false;

			Switcher spriteSwitcher = builder.CreateWithFullPath<Switcher>(isEnabled ? "Prefabs/Interface/Switcher" : "Prefabs/Interface/SwitcherDisabled", null, isEnabled);
			// The initial state is set with false as the second argument, whereas Update passes
			// whether the switcher is active in the hierarchy.
			spriteSwitcher.SetOn(controller.GetBoolean(_name), false);
			spriteSwitcher.OnStateChanged += (Switcher who, bool isOn) => {
				controller.PlayClick();
				controller.SetBoolean(_name, isOn);
			};
			item.Right = spriteSwitcher;
			item.SetActive(false);

			// When a comment is present, the title and switcher are anchored to MAX_SIDE on axis
			// 1. The comment becomes wrapping text sized to the panel width, so the row's height
			// depends on it (see Space).
			if(!String.IsNullOrEmpty(_comment))
			{
				item.Comment = Localization.Localize(_comment, MenuUtils.LocalizationTag);
				SpriteText text = item.GetChild<SpriteText>("Text");
				text.Anchor[1] = Control.anchor.MAX_SIDE;
				text.BorderMax[1] = 5f;
				text.BorderMin[1] = 0f;

				spriteSwitcher.Anchor[1] = Control.anchor.MAX_SIDE;

				SpriteText comment = item.GetChild<SpriteText>("Comment");
				comment.multiline = true;
				comment.HasVerticalLimit = false;
				comment.BorderMax[1] += 5f;
				comment.colorTag = "cellDarkTextColor";
				comment.SetExpectedWidth(Panel.PanelWidth - comment.BorderMin.x * 2f);
			}
			return item;
		}

		void IMenuItem.Open()
		{
		}

		void IMenuItem.Close()
		{
		}

		void IMenuItem.Update(IMenuController controller)
		{
			if(!String.IsNullOrEmpty(_comment))
			{
				// This acts on CurrentItem, so while the item is disabled this call may create the
				// disabled row.
				SpriteText comment = CurrentItem.GetChild<SpriteText>("Comment");
				comment.SetExpectedWidth(Panel.PanelWidth - comment.BorderMin.x * 2f);
			}
			Switcher sw = CurrentItem.Right as Switcher;
			if(sw != null)
			{
				bool state = controller.GetBoolean(_name);
				// SetOn is skipped when the switcher already matches the stored value.
				if(sw.GetOn() != state)
				{
					sw.SetOn(state, sw.gameObject.activeInHierarchy);
				}
			}
		}

		float IMenuItem.Space
		{
			get 
			{
				if(!String.IsNullOrEmpty(_comment))
				{
					SpriteText comment = CurrentItem.GetChild<SpriteText>("Comment");
					comment.SetExpectedWidth(Panel.PanelWidth - comment.BorderMin.x * 2f);
					// The height is the comment height plus 38. For example, a comment 30 units
					// tall gives 40 + 8 + 30 - 10 = 68.
					return 40f + 8f + comment.DesignSize.y - 10f;
				}
				else return _controller.DefaultItemHeight;
			}
		}

		string IMenuItem.Name
		{
			get { return _name; }
		}

		Control IMenuItem.Control
		{
			get {return CurrentItem;}
		}

		bool IMenuItem.IsEnabled
		{
			set { _isEnabled = value; }
		}

		ListItem CurrentItem
		{
			// _isEnabled starts false, so until the setter passes true, this returns the disabled
			// row and creates it on first access.
			get { return _isEnabled ? _enabledItem : DisabledItem; }
		}

		ListItem DisabledItem
		{
			get 
			{
				if(_disabledItem == null)
				{
					// This is built with MenuBuilder.Instance rather than the builder given to
					// Init, under the enabled row's parent. It requires Init to have run.
					_disabledItem = Create(_controller, MenuBuilder.Instance, _enabledItem.transform.parent, false);
				}
				return _disabledItem;
			}
		}
	}
}
