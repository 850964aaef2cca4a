/*
 * A button that exposes its serialized label for text and coloring.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class PhotoModeItem : Button
	{
		[SerializeField]
		private SpriteText _text;
		public SpriteText Text {
			get { return _text; }
		}
	}
}
