/*
 * Draws a sky object's altitude over a Julian-date interval, with a marker for the current moment,
 * midnight separators with date labels, shaded night bands split by a twilight threshold,
 * rise/culmination/set tags and altitude ticks. Apply stores the object and interval, and
 * UpdatePlot rebuilds every layer in turn. Each Set* method first hides all children of its
 * container, then reuses them by index and instantiates its prefab only when it runs out.
 * Horizontal positions map JD linearly onto the control width, and vertical positions go through
 * DegToY, which caches its half-heights on the first call.
 */
using System;
using System.Linq;
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using Evrerel.Interface;

public class PlotControl : Control
{
  /// <summary>
  /// Night bands whose width in points is not greater than this are skipped.
  /// </summary>
  private const int MIN_NIGHT_ZONE_WIDTH = 10;
  /// <summary>
  /// Gap in points kept between neighbouring tags, also used by SetTags as the minimum rise-to-set
  /// distance.
  /// </summary>
  private const int MIN_DIST_BETWEEN_TAGS = 5;
  /// <summary>
  /// LinePoints samples POINTS_COUNT + 1 points, which is 101 at this value.
  /// </summary>
  private const int POINTS_COUNT = 100;
  private const int HORIZONTAL_AXIS_SHIFT = 0;
  /// <summary>
  /// Margin in points kept above and below the curve; it is used by LinePoints, DegToY and the tag
  /// height.
  /// </summary>
  private const int VERTICAL_INSET = 22;
  /// <summary>
  /// Sun altitude in degrees that separates the middle segment of a night band from the two outer
  /// segments.
  /// </summary>
  private const int NAUTICAL_TWILIGHT_DEGREE = -6;
  /// <summary>
  /// Starting value for minTagX, so the first tag cannot begin nearer than this to the left edge.
  /// </summary>
  private const int TAGS_LEFT_INSET = 20;
  

  [SerializeField] private PlaneLineMesh planeLineMesh;
  [SerializeField] private Evrerel.Interface.Sprite point;
  [SerializeField] private Evrerel.Interface.Sprite horizontalAxis;
  [SerializeField] private Transform midnightLineTransform;
  [SerializeField] private Control midnightLinePrefab;
  [SerializeField] private Transform nightZonesTransform;
  [SerializeField] private Control nightZonePrefab;
  [SerializeField] private Transform tagTransform;
  [SerializeField] private Control tagPrefab;
  [SerializeField] private Transform ticksTransform;
  [SerializeField] private Control ticksPrefab;

  private SkyObject selectedObject;
  private double fromJD;
  private double toJD;
  /// <summary>
  /// Filled on the first DegToY call and not recomputed afterwards.
  /// </summary>
  private float? heightAboveHorisonLine;
  private float? heightBelowHorisonLine;

  /// <summary>
  /// Does nothing if no PlaneLineMesh is assigned. Otherwise LinePoints throws for a null object or
  /// when toJD is not after fromJD.
  /// </summary>
  public void Apply(SkyObject skyObject, double fromJD, double toJD)
  {
    if (!planeLineMesh) return;
    selectedObject = skyObject;
    this.fromJD = fromJD;
    this.toJD = toJD;
    UpdatePlot();
  }

  public void UpdateLineColor()
  {
    var lineColor = Styles.Instance.ColorByKey("VisibleTonightPlotLineColor");
    // Only lineColor is compared, but both the dot and line colours are set together.
    if (planeLineMesh.lineColor != lineColor)
    {
      planeLineMesh.dotColor = lineColor;
      planeLineMesh.lineColor = lineColor;
    }
  }

  private void UpdatePlot()
  {
    var nowJD = TimeUtils.GetNowJD();
    var pointsArray = LinePoints(selectedObject, fromJD, toJD);
    // The fraction of the interval already elapsed is scaled by the sample count. For example,
    // with now halfway through, 0.5 * 101 = 50.5, which rounds to 50.
    var pointPositionX = (float) ((nowJD - fromJD) / (toJD - fromJD) * pointsArray.Count);
    // The clamp keeps the index valid when now lies before fromJD or after toJD.
    var pointIndex = Mathf.Clamp(Mathf.RoundToInt(pointPositionX), 0, pointsArray.Count - 1);
    // The sample nearest to now, and that sample dropped onto the zero line, are passed in with
    // it.
    planeLineMesh.GenerateMesh(pointsArray, pointIndex, 0, POINTS_COUNT, pointsArray[pointIndex], new Vector3D(pointsArray[pointIndex].x, 0, 0));

    if (horizontalAxis)
      horizontalAxis.BorderMin.y = DegToY(HORIZONTAL_AXIS_SHIFT) - horizontalAxis.DesignSize.y / 2f;
    SetSkyObjectMark(selectedObject, TimeUtils.GetNowJD(), fromJD, toJD);
    SetMidnightLines(fromJD, toJD);
    SetNightZones(fromJD, toJD);
    SetTags(selectedObject, fromJD, toJD);
    SetTicks();
  }

  private void SetSkyObjectMark(SkyObject skyObject, double nowJD, double fromJD, double toJD)
  {
    if (!point)
      return;
    var size = get_size(true);
    // Centres the marker at the elapsed fraction of the width, at the object's current altitude.
    point.BorderMin.x = Convert.ToSingle((nowJD - fromJD) * size.x / (toJD - fromJD)) - point.DesignSize.x / 2f;
    point.BorderMin.y = DegToY((float) skyObject.GetAltitude(nowJD, SkyCore.navigator)) - point.DesignSize.y / 2f;
  }

  private IndexedDeque<Vector3D> LinePoints(SkyObject obj, double fromJD, double toJD)
  {
    if (obj == null)
      throw new Exception("Provide sky object");
    if (toJD <= fromJD)
      throw new Exception(string.Format("Invalid time interval: {0} -> {1}", (object) fromJD, (object) toJD));
    var vectorArray = new IndexedDeque<Vector3D>();
    // Half width and half height, minus the inset, so the x values run from -num1 to +num1 and 90°
    // reaches num2.
    var num1 = get_size(false).x / 2f;
    var num2 = get_size(false).y / 2f - VERTICAL_INSET * PixelScale;
    for (var index = 0; index <= POINTS_COUNT; ++index)
    {
      // The step divides by 100.0 directly, so the last sample lands on toJD while POINTS_COUNT is
      // 100.
      var currentJD = fromJD + (toJD - fromJD) / 100.0 * index;
      var altitude = obj.GetAltitude(currentJD, SkyCore.navigator);
      // For example, with a height of 100, PixelScale 1 and an altitude of 45°, num2 = 28 and y =
      // 14.
      vectorArray.AddLast(new Vector3D(-num1 + index * 2 * num1 / POINTS_COUNT,
        altitude / 90d * num2 + 90 * HORIZONTAL_AXIS_SHIFT * PixelScale, 0));
    }

    return vectorArray;
  }

  private void SetMidnightLines(double fromJD, double toJD)
  {
    if (!midnightLinePrefab || !midnightLineTransform)
      return;
    // First midnight after the start of fromJD's day. Lines are then placed one day apart until
    // toJD.
    var jd = TimeUtils.StartOfDay(fromJD) + 1.0;
    var num1 = 0;
    var size = get_size(true);
    var width = size.x;
    foreach (Component component in midnightLineTransform)
      component.gameObject.SetActive(false);
    var strArray = new[]
    {
      "JAN",
      "FEB",
      "MAR",
      "APR",
      "MAY",
      "JUN",
      "JUL",
      "AUG",
      "SEP",
      "OCT",
      "NOV",
      "DEC"
    };
    while (jd < toJD)
    {
      var control = num1 >= midnightLineTransform.childCount
        ? Instantiate(midnightLinePrefab, midnightLineTransform).GetComponent<Control>()
        : midnightLineTransform.GetChild(num1).GetComponent<Control>();
      control.BorderMin.x = Convert.ToSingle((jd - fromJD) * width / (toJD - fromJD));
      var array = control.GetComponentsInChildren<SpriteText>().ToArray();
      // Converts to local time and steps back 0.01 day, so dateTime1 is the date ending at this
      // midnight and dateTime2 is the date beginning there.
      var dateTime1 = TimeUtils.JDToUTC(jd + TimeUtils.LocalZoneHour(jd) / 24f - 0.01);
      var dateTime2 = dateTime1.AddDays(1.0);
      // The first separator leaves its left label empty. Month - 1 indexes the abbreviation table.
      array[0].Text = num1 > 0 ? Localization.Localize("CALENDAR_" + strArray[dateTime1.Month - 1]).ToUpperInvariant() + " " + dateTime1.Day : string.Empty;
      array[1].Text = (Localization.Localize("CALENDAR_" + strArray[dateTime2.Month - 1])).ToUpperInvariant() + " " + dateTime2.Day;
      ++jd;
      ++num1;
      control.SetActive(true);
    }
  }

  private void SetNightZones(double fromJD, double toJD)
  {
    if (!nightZonePrefab || !nightZonesTransform)
      return;
    var jd1 = fromJD;
    var num = 0;
    var size = get_size(true);
    var width = size.x;
    foreach (Component component in nightZonesTransform)
      component.gameObject.SetActive(false);
    var sun = SkyCore.objects.SkyObjectByTag("Sun");
    var todayRiseTime = SkyObjectCalculator.GetTodayRiseTime(sun, jd1, SkyCore.navigator);
    var todaySetTime = SkyObjectCalculator.GetTodaySetTime(sun, jd1, SkyCore.navigator);
    // A zero rise time stops the method and leaves no bands shown.
    if (todayRiseTime == 0.0)
      return;
    // If the interval starts after today's sunrise, use the next day's sunrise. Otherwise use the
    // previous day's sunset, so that the first band is a set-to-rise pair.
    if (jd1 > todayRiseTime)
    {
      ++jd1;
      todayRiseTime = SkyObjectCalculator.GetTodayRiseTime(sun, jd1, SkyCore.navigator);
    }
    else
    {
      todaySetTime = SkyObjectCalculator.GetTodaySetTime(sun, jd1 - 1.0, SkyCore.navigator);
    }

    // This function is zero where the Sun's corrected altitude equals NAUTICAL_TWILIGHT_DEGREE, so
    // NextCrossZeroTime finds the threshold crossings.
    VisualAltitudeDelegate function = (currentJD, navigator) => sun.GetCorrectedAltitude(currentJD, navigator) - NAUTICAL_TWILIGHT_DEGREE;
    while (todaySetTime < toJD)
    {
      var x1 = Convert.ToSingle((todaySetTime - fromJD) * width / (toJD - fromJD));
      var x2 = Convert.ToSingle((todayRiseTime - fromJD) * width / (toJD - fromJD));
      if (x2 - x1 > MIN_NIGHT_ZONE_WIDTH)
      {
        var control = num >= nightZonesTransform.childCount
          ? Instantiate(nightZonePrefab, nightZonesTransform).GetComponent<Control>()
          : nightZonesTransform.GetChild(num).GetComponent<Control>();
        control.BorderMin.x = x1;
        control.DesignSize.x = x2 - x1;
        // jdmid is looked for between sunset and sunrise. Its altitude decides whether the band
        // gets a middle segment.
        var jdmid = SkyObjectCalculator.GetCulminationTime(sun, SkyCore.navigator, todaySetTime, todayRiseTime, -1);
        var altitude = sun.GetAltitude(jdmid, SkyCore.navigator);
        var x3 = Convert.ToSingle((jdmid - fromJD) * width / (toJD - fromJD));
        var spriteArray = control.GetComponentsInChildren<Evrerel.Interface.Sprite>();
        // The prefab must hold at least three Sprite children in this order. Their x values are
        // relative to the band's left edge x1.
        var nightMaxTwilight = spriteArray[0];
        var maxTwilightContainer = spriteArray[1];
        var dayMaxTwilight = spriteArray[2];
        if (altitude < NAUTICAL_TWILIGHT_DEGREE)
        {
          // The Sun goes below the threshold, so the band splits at the two crossings into
          // set-to-crossing, crossing-to-crossing and crossing-to-rise segments.
          var jdNight1 = SkyObjectCalculator.NextCrossZeroTime(SkyCore.navigator, function, todaySetTime, jdmid, true);
          var jdNight2 = SkyObjectCalculator.NextCrossZeroTime(SkyCore.navigator, function, jdmid, todayRiseTime, true);
          var x4 = Convert.ToSingle((jdNight1 - fromJD) * width / (toJD - fromJD));
          var x5 = Convert.ToSingle((jdNight2 - fromJD) * width / (toJD - fromJD));
          nightMaxTwilight.DesignSize.x = x4 - x1;
          maxTwilightContainer.BorderMin.x = x4 - x1;
          maxTwilightContainer.DesignSize.x = x5 - x4;
          dayMaxTwilight.BorderMin.x = x5 - x1;
          dayMaxTwilight.DesignSize.x = x2 - x5;
        }
        else
        {
          // The Sun stays above the threshold, so the band splits at jdmid into two parts, and the
          // middle segment gets zero width.
          nightMaxTwilight.DesignSize.x = x3 - x1;
          maxTwilightContainer.DesignSize.x = 0.0f;
          dayMaxTwilight.BorderMin.x = x3 - x1;
          dayMaxTwilight.DesignSize.x = x2 - x3;
        }

        ++num;
        control.SetActive(true);
      }

      // Advances one night: sunset on jd1, then sunrise on the following day.
      todaySetTime = SkyObjectCalculator.GetTodaySetTime(sun, jd1, SkyCore.navigator);
      ++jd1;
      todayRiseTime = SkyObjectCalculator.GetTodayRiseTime(sun, jd1, SkyCore.navigator);
    }
  }

  private void SetTags(SkyObject skyObject, double fromJD, double toJD)
  {
    if (!tagPrefab || !tagTransform) return;

    // The loop increments before use, so the first day tried is fromJD - 1 and events from the day
    // before can still fall inside.
    var _curJD = fromJD - 2;
    var count = 0;
    float minTagX = TAGS_LEFT_INSET;
    var size = get_size(true);
    var width = size.x;
    var height = size.y;

    var labels = new[] {"Rise", "Culmination", "Set"};
    var localizedTags = labels.Select(x => Localization.Localize(x).ToUpperInvariant()).ToArray();
    // The widths are measured with the prefab's first SpriteText, before any tag is placed.
    var localizedTagsLengths = localizedTags.Select(x => tagPrefab.GetComponentInChildren<SpriteText>().GetTextWidth(x)).ToArray();

    // Space needed from rise to set to fit all three tags: two gaps, the full culmination width
    // and half of each outer tag. For example, widths 30/60/30 and gap 5 give 100, and
    // thirdTagAloneLeftSideSpace gives 35.
    var thirdTagWithCulminationLeftSideSpace =
      2 * MIN_DIST_BETWEEN_TAGS + localizedTagsLengths[1] + localizedTagsLengths[0] / 2f + localizedTagsLengths[2] / 2f;
    var thirdTagAloneLeftSideSpace =
      MIN_DIST_BETWEEN_TAGS + localizedTagsLengths[0] / 2f + localizedTagsLengths[2] / 2f;

    Func<double, float> posXByJD = _jd => Convert.ToSingle((_jd - fromJD) * width / (toJD - fromJD));
    Func<int, double, float, SpriteText.HorizontalAlignment, Control> addTag =
      (type, _jd, posX, alignment) =>
      {
        // Positions outside the control are ignored. In that case the count and minTagX do not
        // change.
        if (posX < 0 || posX > width) return null;

        Control control = count >= tagTransform.childCount
          ? Instantiate(tagPrefab, tagTransform).GetComponent<Control>()
          : tagTransform.GetChild(count).GetComponent<Control>();
        control.BorderMin.x = posX;
        // Tags sit in the upper half, with their height reduced by the inset.
        control.BorderMin.y = height / 2f;
        control.DesignSize.y = height / 2f - VERTICAL_INSET;
        var componentsInChildren = control.GetComponentsInChildren<SpriteText>().ToArray();
        componentsInChildren[0].Text = localizedTags[type];
        componentsInChildren[1].Text = FormatUtils.FormatTime(_jd);
        foreach (var spriteText in componentsInChildren)
        {
          spriteText.horizontalAlignment = alignment;
          spriteText.UpdateMesh();
        }

        count++;
        control.SetActive(true);

        // Moves minTagX past the text just placed. Centred text adds half its width, left-aligned
        // text adds its full width, and right-aligned text adds only the gap.
        float space = MIN_DIST_BETWEEN_TAGS;
        if (alignment == SpriteText.HorizontalAlignment.Center)
        {
          space += localizedTagsLengths[type] / 2f;
        }
        else if (alignment == SpriteText.HorizontalAlignment.Left)
        {
          space += localizedTagsLengths[type];
        }

        minTagX = Mathf.Max(minTagX, posX + space);
        return control;
      };

    foreach (Component component in tagTransform)
      component.gameObject.SetActive(false);

    while ((_curJD < toJD + 1) )
    {
      _curJD += 1;
      double _riseTime = SkyObjectCalculator.GetTodayRiseTime(skyObject, _curJD, SkyCore.navigator);
      double _setTime = SkyObjectCalculator.GetTodaySetTime(skyObject, _curJD, SkyCore.navigator);
      // If the set comes before the rise, the next day's set is used instead.
      if (_setTime <= _riseTime)
      {
        _setTime = SkyObjectCalculator.GetTodaySetTime(skyObject, _curJD+1, SkyCore.navigator);
      }

      // The object has no rise, or still no set after the rise. The culmination is then searched
      // over the whole day and shown only if it fits between minTagX and the right edge.
      if (_riseTime == 0 || _setTime <= _riseTime) // не восходит - только кульминация
      {
        var _culminationTime = SkyObjectCalculator.GetCulminationTime(skyObject, SkyCore.navigator, _curJD, _curJD + 1);

        var _posX = posXByJD(_culminationTime);
        if (_posX >= minTagX + localizedTagsLengths[1] / 2f &&
            _posX <= width - localizedTagsLengths[1] / 2f)
        {
          addTag(1, _culminationTime, _posX, SpriteText.HorizontalAlignment.Center);
        }
      }
      else // есть восход, заход и кульминация
      {
        var _culminationTime = SkyObjectCalculator.GetCulminationTime(skyObject, SkyCore.navigator, _riseTime, _setTime);

        var _times = new[] {_riseTime, _culminationTime, _setTime};
        var _posXs = new[] {posXByJD(_riseTime), posXByJD(_culminationTime), posXByJD(_setTime)};

        //если типсов не хватят то проигнорировать
        if (_posXs[2] < minTagX + localizedTagsLengths[2] / 2f ||
            _posXs[0] > width - localizedTagsLengths[0] / 2f)
          continue;

        // The rise tag overlaps on the left, so it is dropped. The culmination is added only if it
        // fits before the set tag, then the set tag is added.
        if (_posXs[0] < minTagX + localizedTagsLengths[0] / 2f)
        {
          if (_posXs[1] >= minTagX + localizedTagsLengths[1] / 2f &&
              _posXs[2] - _posXs[1] > localizedTagsLengths[2] / 2f + localizedTagsLengths[1] / 2f + MIN_DIST_BETWEEN_TAGS)
          {
            addTag(1, _times[1], _posXs[1], SpriteText.HorizontalAlignment.Center);
          }

          addTag(2, _times[2], _posXs[2], SpriteText.HorizontalAlignment.Center);
        }
        else if (_posXs[2] > width - localizedTagsLengths[2] / 2f)
        {
          addTag(0, _times[0], _posXs[0], SpriteText.HorizontalAlignment.Center);
          if (_posXs[1] <= width - localizedTagsLengths[1] / 2f &&
              _posXs[1] - _posXs[0] > localizedTagsLengths[1] / 2f + localizedTagsLengths[0] / 2f + MIN_DIST_BETWEEN_TAGS)
          {
            addTag(1, _times[1], _posXs[1], SpriteText.HorizontalAlignment.Center);
          }
        }
        else
        {
          // All three fit at the edges, so the rise-to-set distance chooses between one, two or
          // three tags.
          var distance = _posXs[2] - _posXs[0];
          if (distance < MIN_DIST_BETWEEN_TAGS)
          {
            addTag(2, _times[2], _posXs[2], SpriteText.HorizontalAlignment.Center); // The smallest distance. Show only last tag
          }
          else if (distance < thirdTagWithCulminationLeftSideSpace)
          {
            if (distance < thirdTagAloneLeftSideSpace) // Left and right sides are not fit. Find in which side it fits
            {
              // A right-aligned rise text would extend left by its full width, past minTagX.
              if (_posXs[0] - localizedTagsLengths[0] < minTagX)
              {
                addTag(2, _times[2], _posXs[2], SpriteText.HorizontalAlignment.Center); // The left side is busy. Show it on the right side
              }
              else if (_posXs[2] + localizedTagsLengths[2] > width)
              {
                addTag(0, _times[0], _posXs[0], SpriteText.HorizontalAlignment.Center); // The right side is busy. Show it on the left side
              }
              else
              {
                // The set text runs rightward from its point and the rise text runs leftward from
                // its point, so they do not meet.
                addTag(2, _times[2], _posXs[2], SpriteText.HorizontalAlignment.Left);
                addTag(0, _times[0], _posXs[0], SpriteText.HorizontalAlignment.Right);
              }
            }
            else
            {
              addTag(0, _times[0], _posXs[0], SpriteText.HorizontalAlignment.Center);
              addTag(2, _times[2], _posXs[2], SpriteText.HorizontalAlignment.Center);
            }
          }
          else
          {
            addTag(0, _times[0], _posXs[0], SpriteText.HorizontalAlignment.Center);
            addTag(1, _times[1], _posXs[1], SpriteText.HorizontalAlignment.Center);
            addTag(2, _times[2], _posXs[2], SpriteText.HorizontalAlignment.Center);
          }
        }
      }
    }
  }

  private void SetTicks()
  {
    if (!ticksPrefab || !ticksTransform)
      return;
    foreach (Component component in ticksTransform)
      component.gameObject.SetActive(false);
    var index = 0;
    // Ticks mark the bottom, the horizon and the top of the altitude range.
    int[] numArray = {-90, 0, 90};
    foreach (var num in numArray)
    {
      var control = index >= ticksTransform.childCount
        ? Instantiate(ticksPrefab, ticksTransform).GetComponent<Control>()
        : ticksTransform.GetChild(index).GetComponent<Control>();
      control.BorderMin.y = DegToY(num) - control.DesignSize.y / 2f;
      control.GetComponentInChildren<SpriteText>().Text = num + "°";
      control.SetActive(true);
      ++index;
    }
  }

  /// <summary>
  /// Maps -90°..90° linearly onto inset..height-inset. For example, with a height of 100,
  /// heightBelowHorisonLine is 28, so 0° gives 50, 90° gives 78 and -90° gives 22. The cache uses
  /// whichever isInPoints the first call had.
  /// </summary>
  private float DegToY(float degree, bool isInPoints = true)
  {
    var pixelScale = isInPoints ? 1f : Utils.PixelScale();
    if (!heightAboveHorisonLine.HasValue || !heightBelowHorisonLine.HasValue)
    {
      var f = get_size(isInPoints).y / 2f;
      heightAboveHorisonLine = f + VERTICAL_INSET * pixelScale;
      heightBelowHorisonLine = f - VERTICAL_INSET * pixelScale;
    }

    return degree / 90f * heightBelowHorisonLine.Value + heightBelowHorisonLine.Value + VERTICAL_INSET * pixelScale;
  }
}
