/*
 * Shows a non-clickable, wrapping text row whose text is localized once in the constructor. Init
 * sizes the text to the panel width. Update keeps that width current and reapplies the
 * "cellDarkTextColor" style color whenever the color changes. Space measures the wrapped text
 * after setting the width.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class TextItem : IMenuItem
	{
		// info
		string _name;
		string _text;
		Color _color;

		SpriteText _spriteText;
		ListItem _control;
		bool _isEnabled;

		public TextItem(string name, string text)
		{
			_name = name;
			_text = Localization.Localize(text, MenuUtils.LocalizationTag);
		}

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent, true);
			_control.SetActive(false);
			_control.enabled = false;
			// Looks up the "Text" child with GetChild, whereas LinkItem uses GetChildRecursively.
			_spriteText = _control.GetChild<SpriteText>("Text");
			_spriteText.BaseCharacterSize = 15f;
			_spriteText.Text = BuildText() ;
			_spriteText.multiline = true;
			_spriteText.HasVerticalLimit = false;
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
			string tag = "cellDarkTextColor";
			Color newColor = Styles.Instance.ColorByKey(tag);
			// _color starts at its default, so the first Update that finds a different style color
			// sets both the color tag and the color itself.
			if(_color != newColor)
			{
				_color = newColor;
				_spriteText.colorTag = tag;
				_spriteText.color = newColor;
			}
		}

		float IMenuItem.Space
		{
			get 
			{
				// The width is set before measuring so that DesignSize.y matches the current panel
				// width; a fixed 20 is added, and the enabled state is not checked.
				_spriteText.SetExpectedWidth(Panel.PanelWidth - _spriteText.BorderMin.x * 2f);
				return 20f + _spriteText.DesignSize.y;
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
			set{_isEnabled = value;}
		}

		string BuildText()
		{
			// A null or empty localized text gives an empty string.
			string res = string.Empty;
			if(!string.IsNullOrEmpty(_text))
			{
				res += _text;
			} 
			return res;
		}
	}
}
