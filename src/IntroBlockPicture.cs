/*
 * An intro block that adds a picture and lays it out by orientation. In portrait the picture is
 * centred under the title and the space after the title grows by its height. In landscape the
 * picture sits left, and description, result and buttons form a 240-wide column on the right.
 * ApplyOrientation sets anchors and widths, retunes the spacing and calls Update. Update places
 * the sprite under the title and can shift the right column down to the sprite's bottom.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;

public class IntroBlockPicture: IntroBlock {
	[SerializeField]
	protected Control sprite;
	[SerializeField]
	protected bool alignToBottom;

	/// <summary>
	/// Zero unless isPortrait is true, in which case it is the sprite height plus 10.
	/// </summary>
	float SpriteSpace{ get{ return isPortrait == true ? sprite.DesignSize.y +10 : 0; } }

	protected override float MaxTextSize{
		get {
			// Text height is limited to the sprite height minus the buttons and the space after
			// the description.
			return sprite.DesignSize.y - blockButtons.DesignSize.y - spaceAfterDescription;
		}
	}

	public override void TuneSpaces(bool singlePage){
		base.TuneSpaces (singlePage);
		// Pushes the content under the title down by the picture. Update subtracts SpriteSpace
		// again so that the sprite itself sits directly after the title.
		spaceAfterTitle += SpriteSpace;
	}

	public override void Update(){
		base.Update ();
		// Example: title BorderMax.y 20, height 30, spaceAfterTitle 16 + 110 and SpriteSpace 110
		// give a sprite offset of 20 + 30 + 126 - 110 = 66.
		sprite.BorderMax.y = blockTitle.BorderMax.y + blockTitle.DesignSize.y + spaceAfterTitle - SpriteSpace;

		if (isPortrait == false && alignToBottom){
			// Y is how far the buttons' bottom lies above the sprite's bottom. Adding it to the
			// column makes both end at the same depth.
			float Y = sprite.BorderMax.y + sprite.DesignSize.y - blockButtons.BorderMax.y - blockButtons.DesignSize.y;
			blockDescription.BorderMax.y += Y;
			blockButtons.BorderMax.y += Y;
			blockResult.BorderMax.y += Y;
			// Own height becomes the lower of the result and button bottoms, plus spaceAfterAll
			// unless skipAfterSpace is set.
			DesignSize.y = Mathf.Max (blockResult.BorderMax.y + blockResult.DesignSize.y, blockButtons.BorderMax.y + blockButtons.DesignSize.y) + (skipAfterSpace == true ? 0 : spaceAfterAll);
		}
	}

	bool? isPortrait;
	public void ApplyOrientation(bool isPortrait){
		// Repeating the same orientation returns early. The first call always applies because
		// isPortrait starts null.
		if (this.isPortrait != null && isPortrait == this.isPortrait)
			return;
		this.isPortrait = isPortrait;
		TuneSpaces (false);

		if (isPortrait == false){
			// Landscape width is 512, or the parent width if that is smaller.
			DesignSize.x = Mathf.Min (512, parent.size.x);
			blockDescription.Anchor[0] = Control.anchor.MAX_SIDE;		blockDescription.DesignSize.x = 240;	blockDescription.BorderMin.x = 240;
			blockResult.Anchor[0] = Control.anchor.MAX_SIDE;			blockResult.DesignSize.x = 240;			blockResult.BorderMin.x = 240;
			blockButtons.Anchor[0] = Control.anchor.MAX_SIDE;			blockButtons.DesignSize.x = 240;		blockButtons.BorderMin.x = 240;
			sprite.Anchor[0] = Control.anchor.MIN_SIDE;
		}else{
			DesignSize.x = 240;
			blockDescription.Anchor[0] = Control.anchor.BOTH_SIDE; 	blockDescription.DesignSize.x = 0;	blockDescription.BorderMin.x = 0;
			blockResult.Anchor[0] = Control.anchor.BOTH_SIDE;		blockResult.DesignSize.x = 0;		blockResult.BorderMin.x = 0;
			blockButtons.Anchor[0] = Control.anchor.BOTH_SIDE; 		blockButtons.DesignSize.x = 0;		blockButtons.BorderMin.x = 0;
			sprite.Anchor[0] = Control.anchor.CENTER;
		}
		Update ();
	}
}
