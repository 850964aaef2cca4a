/*
 * A list row holding a label and an optional separator. HasSeparator reads false when the
 * separator is absent or inactive.
 */
using UnityEngine;
using Evrerel.Interface;

public class PrivacyItem : Control
{
	[SerializeField]
	private SpriteText text;
	public SpriteText Text {get{ return text;}}

	[SerializeField]
	private Control separator;
	public bool HasSeparator {
		get
		{
			return separator != null && separator.isActiveAndEnabled;
		}
		set
		{
			if (separator != null)
				separator.SetActive(value);
		}
	}

}
