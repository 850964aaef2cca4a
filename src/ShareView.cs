/*
 * Forwards the Share and Cancel button clicks to the OnShareClick and OnCancelClick actions and
 * localizes the Cancel labels. The panel's height follows a safe-zone child control.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

public class ShareView : Control
{
    public Button btnShare;
    public Button btnCancel;

    public Action OnShareClick;
    public Action OnCancelClick;

    [SerializeField]
    Control _safeZoneControl;

    void Start()
    {
        // The handlers check the actions at click time, so callers can assign them after Start.
        btnShare.OnButtonClick += who =>
        {
            if (OnShareClick != null)
                OnShareClick();
        };

        btnCancel.OnButtonClick += who =>
        {
            if (OnCancelClick != null)
                OnCancelClick();
        };

        var cancelText = btnCancel.GetChild<SpriteText>("normal");
        var cancelPressedText = btnCancel.GetChild<SpriteText>("pressed");

        cancelText.Text = Localization.Localize("Cancel");
        cancelPressedText.Text = Localization.Localize("Cancel");
    }

    public float Height
    {
        get { return _safeZoneControl.DesignSize.y; }
    }

    public override void OnLayout()
    {
        // Grows the panel to hold the safe-zone control plus its top offset.
        DesignSize.y = _safeZoneControl.DesignSize.y + _safeZoneControl.BorderMin.y;
    }

    public float VisibleSize
    {
        // Counts the bottom offset and height in pixels, rescaled against Utils.PixelScale(1).
        get { return (BorderMin.y + DesignSize.y) * PixelScale / Utils.PixelScale(1); }
    }
}
