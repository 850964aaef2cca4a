/*
 * Lays out one tutorial page on every layout pass. The image and button are placed below the text,
 * the title is sized to its text and shifted past its icon when the icon is visible, and Content
 * gets the height left under Header. The button width is recomputed from ButtonTitle when the
 * slide size changes or ButtonTitleText is set.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Sky;
using Evrerel.Interface;

public class TutorialSlide : Control {
	public SpriteText Title;
	public SpriteText Text;
	public Sprite Image;
	public Sprite TitleIcon;
	public Button Button;
	public SpriteText ButtonTitle;
	public Sprite ButtonIcon;

	public Control Content;
	public Control Header;
	public override void OnLayout(){
		Text.SetExpectedWidth (Text.size.x);
		Image.DesignSize = Image.ScaledUVSize () * 0.5f;
		// Image and button share the same top offset, the text height plus its two borders.
		Image.BorderMax.y = Text.DesignSize.y + Text.BorderMax.y + Text.BorderMin.y;
		Button.BorderMax.y = Text.DesignSize.y + Text.BorderMax.y + Text.BorderMin.y;
		TitleIcon.DesignSize = TitleIcon.ScaledUVSize () * 0.5f;

		if (Title.Text != null)
			Title.DesignSize.x = EvenSize (Title.GetTextWidth (Title.Text));
		// The title moves past the icon's full footprint only while the icon is active in the
		// hierarchy.
		if (TitleIcon.gameObject.activeInHierarchy)
			Title.BorderMin.x = TitleIcon.DesignSize.x + TitleIcon.BorderMax.x + TitleIcon.BorderMin.x;
		else 
			Title.BorderMin.x = 0;

		Header.DesignSize.x = Header.get_sufficient_size (false, true).x;

		
		
		Vector2 size = this.size;
		Content.DesignSize.y = size.y - Header.DesignSize.y - Header.BorderMax.y - Header.BorderMin.y;
		
		// prevSize starts at zero, so the first non-zero size always updates the button.
		if (size != prevSize) {
			prevSize = size;
			UpdateButtonTitleLayout ();
		}
	}

	Vector2 prevSize;
	public string ButtonTitleText {
		set {
			ButtonTitle.Text = value;
			UpdateButtonTitleLayout ();
		}
	}

	private void UpdateButtonTitleLayout ()
	{
		// Example: width 300 with 16-wide borders gives a cap of 268. A 400-wide title is cut to
		// 268, and the button becomes 300.
		float maxTitleWidth = size.x - (ButtonTitle.BorderMin.x + ButtonTitle.BorderMax.x);
		float titleWidth = ButtonTitle.GetTextWidth (ButtonTitle.Text);

		ButtonTitle.DesignSize.x = Mathf.Min (maxTitleWidth, titleWidth);

		Button.DesignSize.x = ButtonTitle.DesignSize.x + ButtonTitle.BorderMax.x + ButtonTitle.BorderMin.x;
	}
}
