/*
 * Sets the text of every SpriteText under a control, inactive children included, to one string.
 */
using Evrerel.Interface;

namespace Evrerel {
	public static class ControlExtension {
		public static void SetAllCaptions(this Control control, string text) {
			foreach (var label in control.gameObject.GetComponentsInChildren<SpriteText>(true)) {
				label.Text = text;
			}
		}
	}
}
