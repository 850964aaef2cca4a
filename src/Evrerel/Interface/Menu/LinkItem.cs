/*
 * Shows one wrapping text row built from an optional prefix, a colored link part and an optional
 * suffix; clicking it performs "OpenUrl" with the stored url. The constructor localizes the pieces
 * once. BuildText joins them with single spaces and wraps the link in a rich-text color tag whose
 * hex comes from _color. Update re-reads the style color on each call and rebuilds the text only
 * when it changed. Space reports zero until the item is enabled.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class LinkItem : IMenuItem
	{
		// info
		protected string _name;
		protected string _beforeLink;
		protected string _link;
		protected string _afterLink;
		protected Color _color;
		protected string _url;
		protected string _linkColorTag;

		protected SpriteText _spriteText;
		protected ListItem _control;
		protected bool _isEnabled;

		private const string SYMBOLS = "0123456789abcdef";
		public LinkItem(string name, string beforeLink, string link, string afterLink, string url, string linkColorTag)
		{
			_name = name;
			// A null or empty prefix key gives an empty string and is not localized.
			_beforeLink = String.IsNullOrEmpty(beforeLink) ? String.Empty : Localization.Localize(beforeLink, MenuUtils.LocalizationTag);
			// For this one credits key, a line made from Versions.Version and Versions.GitHash is
			// put above the localized prefix.
			if(beforeLink == "HELP_CREDITS_EVREREL_LABEL1")
			{
				_beforeLink = "Version " + Versions.Version +" "+ Versions.GitHash + "\n" + _beforeLink;
			}
			_link = Localization.Localize(link, MenuUtils.LocalizationTag);
			// The %APP_NAME% placeholder in the suffix is replaced with Application.productName.
			_afterLink = String.IsNullOrEmpty(afterLink) ? String.Empty : Localization.Localize(afterLink, MenuUtils.LocalizationTag).Replace("%APP_NAME%", Application.productName);
			_url = url;
			// Only null falls back to "MainInterface"; an empty tag is kept as given.
			_linkColorTag = linkColorTag == null ? "MainInterface" : linkColorTag;
		}

		public virtual void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItemSimple", parent, true);
			_control.OnButtonClick = delegate(Button _) {controller.PerformAction("OpenUrl", _url);};
			_control.SetActive(false);
			_spriteText = _control.GetChildRecursively<SpriteText>("Text");
			// _color still holds its default here, with r, g and b at zero, so the link is first
			// tagged 000000. The first Update that finds a different style color rebuilds the
			// text.
			_spriteText.Text = BuildText() ;
			_spriteText.multiline = true;
			_spriteText.HasVerticalLimit = false;
			// The expected width is the panel width minus the minimum border, taken twice (once
			// for each side).
			_spriteText.SetExpectedWidth(Panel.PanelWidth - _spriteText.BorderMin.x * 2f);
		}

		void IMenuItem.Open()
		{
		}

		void IMenuItem.Close()
		{
		}

		void IMenuItem.Update(IMenuController controller)
		{
			_spriteText.SetExpectedWidth(Panel.PanelWidth - _spriteText.BorderMin.x * 2f);

			// update color
			Color newColor = Styles.Instance.ColorByKey(_linkColorTag);
			if(_color != newColor)
			{
				_color = newColor;
				_spriteText.Text = BuildText();
			}
		}

		public virtual float Space
		{
			get 
			{
				// A disabled item takes no height. The width is set before measuring so that
				// DesignSize.y reflects wrapping at the current panel width, and a fixed 20 is
				// added to it.
				if(!_isEnabled) return 0;
				_spriteText.SetExpectedWidth(Panel.PanelWidth - _spriteText.BorderMin.x * 2f);
				return 20f + _spriteText.DesignSize.y;
			}
		}


		string IMenuItem.Name
		{
			// Falls back to "Credits" when no name was given.
			get {return String.IsNullOrEmpty(_name) ? "Credits" : _name;}
		}

		Control IMenuItem.Control
		{
			get {return _control;}
		}

		bool IMenuItem.IsEnabled
		{
			set{_isEnabled = value;}
		}

		protected virtual string BuildText()
		{
			// A space is added only between non-empty parts. For example, prefix "A", link "B" and
			// an empty suffix give "A <color=#rrggbb>B</color>".
			string res = string.Empty;
			if(!string.IsNullOrEmpty(_beforeLink))
			{
				res += _beforeLink;
			} 
			if(!string.IsNullOrEmpty(_link))
			{
				res += (string.IsNullOrEmpty(res) ? string.Empty : " ") + String.Format("<color=#{0}>{1}</color>", ColorToHex(_color), _link);
			}
			if(!string.IsNullOrEmpty(_afterLink))
			{
				res += (string.IsNullOrEmpty(res) ? string.Empty : " ") + _afterLink;
			}
			return res;
		}

		protected string ColorToHex(Color color)
		{
			// Alpha is ignored, so the result is always six hex digits.
			return FloatToHex(color.r) + FloatToHex(color.g) + FloatToHex(color.b);
		}

		private string FloatToHex(float value)
		{
			// Expects a component in 0..1, so the rounded value is 0..255 and both digits index
			// the 16-character table. For example, 0.5 becomes 127.5, which rounds to 128, giving
			// "80".
			int i_value = Mathf.RoundToInt(value * 255);
			return SYMBOLS[i_value / 16].ToString() + SYMBOLS[i_value % 16];
		}
	}
}
