/*
 * Store button that shows either one common caption with its normal and pressed controls, or a
 * split layout with left and right captions and controls. Awake selects the split layout.
 * SetCaption writes the text to both the common and right captions, so it appears in either
 * layout.
 */
using UnityEngine;
using Evrerel.Interface;

public class SplittedStoreButton : StoreButton {
    [SerializeField]
    private SpriteText commonCaption, leftCaption, rightCaption;
    [SerializeField]
    private Control commonNormalControl, commonPressedControl, leftNormalControl,
        leftPressedControl, leftSeparator, rightNormalControl, rightPressedControl;

    public string RightCaption {
        get { return rightCaption.Text; }
        set {
            rightCaption.Text = value;
            rightCaption.SetExpectedWidth(rightCaption.DesignSize.x);
        }
    }

    public string LeftCaption {
        get { return leftCaption.Text; }
        set {
            leftCaption.Text = value;
            leftCaption.SetExpectedWidth(leftCaption.DesignSize.x);
            float width = leftCaption.GetTextWidth(value);
            // Separator width is the text width plus 6, capped at the caption width: text 40 wide
            // in a 100-wide caption gives 46, and text 120 wide gives 100.
            if (leftSeparator != null) leftSeparator.DesignSize.x = Mathf.Min(width + 6, leftCaption.DesignSize.x);
        }
    }

    public bool IsSplitted {
        // The split state is read back from whether the common caption is inactive.
        get { return !commonCaption.isActiveAndEnabled; }
        set {
            commonCaption.SetActive(!value);
            commonNormalControl.SetActive(!value);
            commonPressedControl.SetActive(!value);
            leftCaption.SetActive(value);
            rightCaption.SetActive(value);
            leftNormalControl.SetActive(value);
            rightNormalControl.SetActive(value);
            leftPressedControl.SetActive(value);
            rightPressedControl.SetActive(value);
        }
    }

    public override void Awake() {
        base.Awake();

        IsSplitted = true;
    }

    public override void SetCaption(string newCaption, bool immediately = false) {
        commonCaption.Text = newCaption;
        RightCaption = newCaption;

        float width = commonCaption.size.x;
        commonCaption.SetExpectedWidth(width);
    }
}
