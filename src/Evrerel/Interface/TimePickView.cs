/*
 * Wraps a DrumTimePicker with a confirm button and a warning text about the allowed time range.
 * Confirm hands the picker's clamped Julian day and a success callback to the JdSelected
 * subscribers, who decide whether to call it. With no subscriber, the callback runs at once and
 * invokes SettingTime. UpdateText fills the warning template and then resizes its height once the
 * frame ends.
 */
using UnityEngine;
using System;
using System.Collections;
using Evrerel.MathLib;
using Evrerel.StarWalk;
using Evrerel.Sky;

namespace Evrerel.Interface
{
  public class TimePickView : Control
  {
    [SerializeField] private SpriteText _warningText;

    public DrumTimePicker timePicker;
    public Button confirmButton;

    private string _formatText;

    public string FormatText
    {
      get
      {
        // Localized once, on first use, and cached.
        if (_formatText == null)
        {
          _formatText = Localization.Localize("TIME_LIMITED_FOR_OBJECT");
        }
        return _formatText;
      }
    }

    private bool _useAmPm;

    public Func<bool> SettingTime;

    public event Action<double, Action> JdSelected;

    public override void Awake()
    {
      base.Awake();

      _useAmPm = Device.Is12HourFormat;

      UpdateText();

      confirmButton.OnButtonClick = ConfirmButton_OnButtonClick;
    }

    private void ConfirmButton_OnButtonClick(Button button)
    {
      // SettingTime's bool result is ignored here.
      Action successCallback = () =>
      {
        if (SettingTime != null)
          SettingTime();
      };

      if (JdSelected != null)
        JdSelected(timePicker.Time.JD, successCallback);
      else
        successCallback();
    }

    public void UpdateText()
    {
      if (_warningText != null)
      {
        _warningText.Text = FormatText
          .Replace("%OBJECTNAME%", SkyCore.selection.SelectedObject.ShortTitle)
          .Replace("%timeMin%", new TimeStruct(TimeManager.Instance.MinJD).Format(_useAmPm))
          .Replace("%timeMax%", new TimeStruct(TimeManager.Instance.MaxJD).Format(_useAmPm));

        StartCoroutine(FixWarningHeight());
      }
    }

    private IEnumerator FixWarningHeight()
    {
      // Defers measuring until the end of the current frame.
      yield return new WaitForEndOfFrame();

      var simpleSize = _warningText.GetTextSizeSimple(_warningText.Text);

      // mult is the text width in available widths; for example, 250 across 100 gives 2.5, which
      // becomes 3.5 and truncates to 3 lines. An exact 2.0 stays 2. Each line gets 1.5 times the
      // single-line height.
      float mult = simpleSize.x / (size.x - _warningText.BorderMin.x - _warningText.BorderMax.x);

      if (mult % 1 > 0)
        mult += 1;

      float h = simpleSize.y * 1.5f * (int)mult;
      _warningText.DesignSize = new Vector2(_warningText.DesignSize.x, (int)h);
    }
  }
}
