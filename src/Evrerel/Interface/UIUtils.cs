using System;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Applies the style tags of a subtree, inactive objects included: each Colored's colorTag
	/// gives its color and each SpriteText's characterSizeTag its base character size.
	/// </summary>
	public static class UIUtils
	{
		public static void ColorizeRecursively(this Transform root, Func<string, Color> colorByTag)
		{
			foreach (var colored in root.GetComponentsInChildren<Colored>(true))
				if (!string.IsNullOrEmpty(colored.colorTag))
					colored.color = colorByTag(colored.colorTag);
		}

		public static void ChangeStyleRecursively(this Transform root, Func<string, Color> colorByTag, Func<string, int> fontSizeByTag)
		{
			ColorizeRecursively(root, colorByTag);
			foreach (var text in root.GetComponentsInChildren<SpriteText>(true))
				if (!string.IsNullOrEmpty(text.characterSizeTag))
					text.BaseCharacterSize = fontSizeByTag(text.characterSizeTag);
		}
	}
}
