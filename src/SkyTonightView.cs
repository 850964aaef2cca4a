/*
 * Shows tonight's calendar events as a list next to a detail area: title, next zero-crossing time,
 * arrow, icon, plot and description. Awake hooks up the optional Siri shortcut button, sizes the
 * plot zone, and subscribes to orientation changes and to picture clicks in the list; OnDestroy
 * removes each of these subscriptions. An orientation change only sets a flag, and Update
 * reapplies the layout while the flag is set. A clicked event goes to Apply, which fills the
 * detail area and logs analytics for every selection but the first.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.StarWalk;
using Evrerel.Service.NewsFeed;
using System;
using System.Linq;
using Evrerel.Metrics;

public class SkyTonightView : Evrerel.Interface.Control
{
  [SerializeField]
  Evrerel.Interface.Control plotZone;
  [SerializeField]
  PlotControl plotControl;
  [SerializeField]
  Evrerel.Interface.NavigationBar navigation;
  [SerializeField]
  SkyTonightVList list;
  [SerializeField]
  Evrerel.Interface.Sprite arrowIcon;
  [SerializeField]
  Evrerel.Interface.SpriteText title;
  [SerializeField]
  Evrerel.Interface.SpriteText timeLabel;
  [SerializeField]
  Evrerel.Interface.SpriteText description;
  [SerializeField]
  Evrerel.Interface.Sprite icon;

  public event System.Action OnReady;

  /// <summary>
  /// Lets LogEvent skip the first event shown.
  /// </summary>
  private bool _firstSelection = true;

  private Button siriShortcutButton;

  public bool IsReady
  {
    get { return list.IsReady; }
  }

  public override void Awake()
  {
    base.Awake();

    // The button is optional; it is hidden when the shortcut service is unavailable.
    siriShortcutButton = navigation.GetComponentsInChildren<Button>().FirstOrDefault(x => x.name == "SiriShortcutButton");
    if (siriShortcutButton)
    {
      if (SkyTonightSiriService.Instance.SiriShortcutService.IsAvailable)
      {
        siriShortcutButton.OnButtonClick += OnSiriShortcutButtonClick;
      }
      else
      {
        siriShortcutButton.SetActive(false);
      }
    }
    InitLayout();
    ApplyOrientation();
    Singleton<Orientation>.Instance.OrientationChanged += WillApplyOrientation;
    list.OnEventPictureClicked += EventPictureClick;
  }

  private void Ready()
  {
    OnReady.Raise();
  }

  public void ResetEvents()
  {
    list.ResetEvents();
  }

  public void SubscribeAndRequest()
  {
    // Removing before adding keeps exactly one subscription when this method is called repeatedly.
    list.OnReady -= Ready;
    list.OnReady += Ready;
    list.SubscribeAndRequest();
  }

  void EventPictureClick(CalendarEvent calendarEvent)
  {
    Apply(calendarEvent);
  }

  void InitLayout()
  {
    if (!plotZone) return;

    plotZone.DesignSize.x = GetPlotZoneDefaultWidth();
    // The description's height is the gap between the plot control's and the description's bottom
    // borders, minus 10.
    description.SetExpectedWidthAndHeight(plotZone.DesignSize.x, plotControl.BorderMax.y - description.BorderMax.y - 10);
  }

  float GetPlotZoneDefaultWidth(Vector2? expectedSize = null)
  {
    if (!expectedSize.HasValue)
      expectedSize = parent.expected_size;

    // Uses the shorter side: on 768×1024 with a 20 border, the width is 768 − 40 = 728.
    var min = Mathf.Min(expectedSize.Value.x, expectedSize.Value.y);
    return min - plotZone.BorderMax.x * 2;
  }

  #region Orientations
  bool _updateOrientation = false;

  void WillApplyOrientation()
  {
    _updateOrientation = true;
  }

  void ApplyOrientation()
  {
    if (!list)
      return;

    // Equal width and height counts as landscape.
    var isPortrait = Screen.width < Screen.height;

    // In global screen cs.
    var safeZone = SafeZones.GetInterfaceSafeZoneInsets();
    // In local control cs.
    var size = parent.expected_size - new Vector2(safeZone.left + safeZone.right, safeZone.top + safeZone.bottom) / Utils.PixelScale();
    var min = Mathf.Min(size.x, size.y);

    list.maxInset = safeZone.bottom / Utils.PixelScale();

    if (Device.IsTablet)
    {
      // Tablets get a plot 70% of the shorter side tall.
      plotZone.DesignSize.y = min * 0.70f;
      if (!isPortrait)
      {
        var mixWidth = GetPlotZoneDefaultWidth(size);
        // This is the width left after one picture of the landscape grid and the list's borders;
        // the plot narrows to it when it is smaller than the default.
        var listWidth = size.x - SkyTonightVList.GetPictureSize(mixWidth, SkyTonightVList.GetPicsInRow(isPortrait: false)).x - list.BorderMin.x * 2;
        if (listWidth < mixWidth)
        {
          plotZone.DesignSize.x = listWidth;
        }
      }
      else
      {
        plotZone.DesignSize.x = GetPlotZoneDefaultWidth(size);
      }
    }

    if (isPortrait)
    {
      // Portrait stacks the list under the plot: its bottom border clears the plot's height and
      // border, plus 16.
      list.BorderMax.y = plotZone.DesignSize.y + plotZone.BorderMax.y + 16f;
      list.DesignSize.x = size.x - list.BorderMin.x * 2;
    }
    else
    {
      list.BorderMax.y = plotZone.BorderMax.y;
      // Landscape places them side by side; the list takes the width left after the plot and its
      // borders.
      list.DesignSize.x = size.x - plotZone.DesignSize.x - plotZone.BorderMax.x * 2 - list.BorderMin.x;
    }
  }

  #endregion

  void OnDestroy()
  {
    if (siriShortcutButton)
    {
      siriShortcutButton.OnButtonClick -= OnSiriShortcutButtonClick;
    }
    if (Singleton<Orientation>.HasInstance)
      Singleton<Orientation>.Instance.OrientationChanged -= WillApplyOrientation;
    if (list)
    {
      list.OnEventPictureClicked -= EventPictureClick;
      list.OnReady -= Ready;
    }
  }

  private void OnSiriShortcutButtonClick(Button who)
  {
    Audio.PlayClick();
    SkyTonightSiriService.Instance.ShowController();
  }

  public void Apply(CalendarEvent calendarEvent)
  {
    title.Text = calendarEvent.PublicTitle;

    double now = TimeUtils.GetNowJD();
    SkyObject obj = calendarEvent.Objects[0];
    double crossZeroTime = 0.0;
    // A result of 0 means no crossing was found in the next day, so the time label is emptied and
    // the arrow hidden.
    crossZeroTime = SkyObjectCalculator.NextCrossZeroTime(obj, SkyCore.navigator, now, now + 1, false);

    timeLabel.Text = crossZeroTime == 0.0 ? string.Empty : FormatUtils.FormatTime(crossZeroTime);

    if (crossZeroTime == 0.0)
    {
      arrowIcon.SetActive(false);
    }
    else
    {
      arrowIcon.SetActive(true);
      var altitude = obj.GetCorrectedAltitude(now, SkyCore.navigator);
      // The arrow keeps its normal scale when the object is at or below the horizon and is flipped
      // vertically when the object is above it.
      arrowIcon.transform.localScale = new Vector3(1, (float)(altitude <= 0.0 ? 1 : -1), 1);
    }

    icon.SetTexture(calendarEvent.Objects[0].Icon);
    icon.SetActive(true);

    double jd = TimeUtils.StartOfToday();
    // Plots from 3 hours before the start of today (0.125 day) to 36 hours after it (1.5 days).
    plotControl.Apply(obj, jd - 0.125, jd + 1.5);
    description.Text = calendarEvent.Description;

    LogEvent(calendarEvent);
  }

  void LogEvent(CalendarEvent calendarEvent)
  {
    if (_firstSelection)
    {
      _firstSelection = false;
      return;
    }

    // Above-horizon events log their first object's analytics tag; others log the event type's
    // name.
    if (calendarEvent.Type == CalendarEvent.EventType.CalendarEventAboveHorizon && calendarEvent.Objects.Count > 0)
    {
      SkyObject obj = calendarEvent.Objects[0];
      Analytics.LogEvent("SkyTonight", "Select", obj.AnalyticsTag);
    }
    else
    {
      Analytics.LogEvent("SkyTonight", "Select", calendarEvent.Type.ToString());
    }
  }

  void Update()
  {
    if (_updateOrientation)
      ApplyOrientation();
  }

  void OnEnable()
  {
    plotControl.UpdateLineColor();
  }
}
