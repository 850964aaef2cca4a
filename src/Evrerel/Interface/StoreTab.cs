/*
 * Tab checkbox with a localized title and helpers to measure and shrink it. Awake caches the title
 * and top sprites and the starting character size, which FitText and DesiredTabSize measure
 * against. SetOn swaps color tags and the top inset, then reapplies styles.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreTab : CheckBox
	{
		/// <summary>
		/// Holds a title assigned before Awake; once textObject exists, Title reads and writes the
		/// text itself.
		/// </summary>
		string title = null;
		SpriteText textObject = null;
		Sprite9 topObject;

		float _initialCharacterSize;

		float MIN_CHARACTER_SIZE = 10;
		float MIN_TAB_WIDTH = 100;
		
		public StoreTab() {}

		public string Title
		{
			get
			{
				if (textObject != null)
				{
					return textObject.Text;
				}

				return title;
			}
			set
			{
				if (textObject != null)
				{
					textObject.Text = value;
				}

				title = value;
			}
		}

		public override void Awake()
		{
			base.Awake();
			textObject = this.GetChild<SpriteText>("title");
			topObject = this.GetChild<Sprite9>("top");
			
			textObject.Text = Localization.Localize(Title, "store");
			_initialCharacterSize = textObject.BaseCharacterSize;
		}

		public float CharacterSize
		{
			get
			{
				return textObject.BaseCharacterSize;
			}
			set
			{
				textObject.BaseCharacterSize = value;
			}
		}

		/// <summary>
		/// Steps down one unit from the initial size until the title fits between the text borders,
		/// stopping at MIN_CHARACTER_SIZE even if still too wide; returns the size without applying
		/// it.
		/// </summary>
		public float FitText(float maxWidth)
		{
			float width = maxWidth - textObject.BorderMax.x - textObject.BorderMin.x;
			float size = _initialCharacterSize;
			while (size > MIN_CHARACTER_SIZE)
			{
				if (textObject.GetTextWidthForCharacterSize(Title, size) <= width)
				{
					break;
				}

				--size;
			}

			return size;
		}
		
		public override void SetOn(bool val)
		{
			base.SetOn(val);

			string tag = val ? "PanelMainInterface" : "PanelContentInterface";

			if (topObject != null)
			{
				// The selected tab's top sits flush, an unselected one is inset 4.
				topObject.BorderMin.y = val ? 0 : 4;
				topObject.colorTag = tag;
			}

			if (textObject != null)
			{
				textObject.colorTag = tag;
			}

			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		}

		public float tabSize
		{
			get
			{
				return selfSize.x;
			}
		}

		public float DesiredTabSize
		{
			get
			{
				// Width at the initial text size plus borders, at least MIN_TAB_WIDTH.
				return Mathf.Max(MIN_TAB_WIDTH, textObject.GetTextWidthForCharacterSize(Title, _initialCharacterSize) + textObject.BorderMax.x + textObject.BorderMin.x);
			}
		}
		
		private Vector2 selfSize
		{
			get
			{
				Vector2 size = Vector2.zero;
				
				if (textObject != null)
				{
					size.x = textObject.GetTextWidth(textObject.Text) + textObject.BorderMax.x + textObject.BorderMin.x;
				}
				
				if (textObject.roundPixel)
				{
					// Rounds and makes the width even, e.g. 37.3 becomes 37 and then 38.
					size.x = Mathf.RoundToInt(size.x);
					size.x += size.x % 2;
				}				
				
				return new Vector2(size.x, DesignSize.y);
			}
		}
	}
}
