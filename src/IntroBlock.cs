/*
 * Layout block for an intro page, made of a title followed by either a description with buttons
 * or, once done, a result text in the same place. Update stacks these parts below the title using
 * the spacing fields and sets the block's own height from the lower stack. Done and Interactable
 * switch visibility and color tags. TuneSpaces picks the spacing for single-page or multipage use,
 * and it takes effect at the next Update.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel;

public class IntroBlock : Control {
	[SerializeField]
	protected SpriteText blockTitle;
	[SerializeField]
	protected SpriteText blockDescription;
	[SerializeField]
	protected SpriteText blockResult;
	[SerializeField]
	protected Control blockButtons;
	[SerializeField]
	protected bool skipAfterSpace;
	[SerializeField]
	protected bool noTemplateButtons;
	[SerializeField]
	protected Control[] buttons;

	public bool CapitalizeTitle;

	protected float spaceAfterTitle = 2f;
	protected float spaceAfterDescription = 4f;
	protected float spaceAfterAll = 12f;
	protected bool _done;
	private bool _interactable;

	protected virtual float MaxTextSize {
		get {
			// Height left for the description or result text: the parent's height minus the title,
			// its top offset, both spacings and the button row.
			return parent.size.y - blockTitle.DesignSize.y - blockTitle.BorderMax.y - spaceAfterTitle - spaceAfterDescription - (blockButtons.DesignSize.y);
		}
	}

	/// <summary>
	/// Single-page use has tight gaps with 12 below the block. Multipage use has larger gaps and
	/// nothing below.
	/// </summary>
	public virtual void TuneSpaces(bool singlePage) {
		if (singlePage) {
			spaceAfterTitle = 2f;
			spaceAfterDescription = 4f;
			spaceAfterAll = 12f;
		}
		else {
			spaceAfterTitle = 12f;
			spaceAfterDescription = 16f;
			spaceAfterAll = 0f;
		}
	}

	public override void Awake() {
		base.Awake();
		// Applies the initial false states so the children start consistent with the fields.
		ApplyInteractable();
		ApplyDone();
		blockResult.HasVerticalLimit = true;
		blockDescription.HasVerticalLimit = true;
	}

	public void Start() {
		// Lays out once on the first frame, after every Awake has run.
		Update();
		Layout(parent);
	}
	public bool Done {
		get { return _done; }
		set {
			// Setters skip reapplying when the value is unchanged.
			if (Done == value) {
				return;
			}
			_done = value;
			ApplyDone();
		}
	}

	public bool Interactable {
		get { return _interactable; }
		set {
			if (Interactable == value) {
				return;
			}
			_interactable = value;
			ApplyInteractable();
		}
	}

	private void ApplyDone() {
		blockDescription.SetActive(!Done);
		blockButtons.SetActive(!Done);
		blockResult.SetActive(Done);
	}

	private void ApplyInteractable() {
		var color = Interactable ? "IntroTextColor" : "IntroDisabledColor";
		blockTitle.colorTag = color;
		blockDescription.colorTag = color;
		// The buttons array must hold at least one entry. The second button shows when the block
		// is not interactable or when noTemplateButtons is set.
		buttons[0].SetActive(Interactable);
		if (buttons.Length > 1) {
			buttons[1].SetActive(!Interactable || noTemplateButtons);
		}
		// Recolors the whole subtree so the new color tags take effect.
		transform.ColorizeRecursively(Styles.Instance.ColorByKey);
	}


	public virtual void Update() {
		// The description and result both start just below the title. For example, a title top of
		// 10, height 20 and spacing 2 give 32.
		blockDescription.BorderMax.y = blockTitle.BorderMax.y + blockTitle.DesignSize.y + spaceAfterTitle;
		blockResult.BorderMax.y = blockTitle.BorderMax.y + blockTitle.DesignSize.y + spaceAfterTitle;
		blockButtons.BorderMax.y = blockDescription.BorderMax.y + blockDescription.DesignSize.y + spaceAfterDescription;
		// The block height is the lower bottom edge of the result or the buttons, plus the
		// trailing space unless skipAfterSpace is set. For example, a result ending at 80 and
		// buttons ending at 100 with space 12 give 112.
		DesignSize.y = Mathf.Max(blockResult.BorderMax.y + blockResult.DesignSize.y, blockButtons.BorderMax.y + blockButtons.DesignSize.y) + (skipAfterSpace ? 0f : spaceAfterAll);
		blockResult.SetExpectedWidthAndHeight(blockResult.DesignSize.x, MaxTextSize);
		blockDescription.SetExpectedWidthAndHeight(blockDescription.DesignSize.x, MaxTextSize);
	}

	public void EnableResult(string text, bool forced = false) {
		// Once the block is done, a new result is ignored unless forced.
		if (Done && !forced) {
			return;
		}
		blockResult.Text = text;
		Done = true;
	}

	public void SetButtonCaption(string caption, int index = -1) {
		for (int i = 0; i != buttons.Length; ++i) {
			// An index of -1 sets every button. Any other index sets only that button.
			if (index != -1 && i != index) {
				continue;
			}
			buttons[i].SetAllCaptions(caption);
		}
	}

	public void SetBlockTitle(string blockTitleCaption) {
		if (CapitalizeTitle) {
			blockTitleCaption = blockTitleCaption.ToUpper();
		}
		blockTitle.Text = blockTitleCaption;
	}

	public void SetBlockDescription(string blockDescriptionText) {
		blockDescription.Text = blockDescriptionText;
	}

	public void SetButtonsColor(bool picBackgroundStyle) {
		foreach (var button in buttons) {
			// Each button needs "normal" and "pressed" children that carry a Sprite9.
			button.transform.Find("normal").GetComponent<Sprite9>().colorTag = picBackgroundStyle ? "IntroMultipageButtonColor" : "IntroButtonColor";
			button.transform.Find("pressed").GetComponent<Sprite9>().colorTag = picBackgroundStyle ? "IntroMultipageButtonPressedColor" : "IntroButtonPressedColor";
		}
		transform.ColorizeRecursively(Styles.Instance.ColorByKey);
	}
}
