using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A Control with a tint: color is set directly or from colorTag through Styles (by
	/// UIUtils.ColorizeRecursively and ChangeStyleRecursively); finalColor is the tint last applied.
	/// </summary>
	public class Colored : Control
	{
		public Color color = Color.white;
		public string colorTag;
		protected Color finalColor = Color.white;

		public override void OnLayout()
		{
			finalColor = color;
		}
	}
}
