/*
 * Shows the mission list, sorted by each tag's localized name, inside a clipping panel. Each time
 * the control is enabled, it scrolls back to the first item, reactivates the list and resets the
 * bottom borders of both the list and the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

public class MissionView : Control
{
  private MissionList commonList;

  private ClippingPanel listClippingPanel;
  public OnMissionItemSelectedDelegate OnMissionItemSelected;
  public delegate void OnMissionItemSelectedDelegate(string item);

  private AnimatedFloat shiftAnimation = new AnimatedFloat();


  public override void Awake()
  {
    commonList = transform.Find("CommonList").GetComponent<MissionList>();
    commonList.SetActive(false);
    listClippingPanel = transform.Find("ListClippingPanel").GetComponent<ClippingPanel>();

    // Only the z position changes; x and y are kept as they are.
    transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -10000f);
  }


  void OnDestroy()
  {
  }

  public void Prepare(List<string> missionTags)
  {
    commonList.missionItems = missionTags;
    // Tags are compared by the text that Localization gives for "name_" plus the tag, not by the
    // raw tag.
    commonList.missionItems.Sort((x, y) => Localization.Localize("name_" + x, "name").CompareTo(Localization.Localize("name_" + y, "name")));
    commonList.ResetContent();
  }

  private void ScrollToStart()
  {
    commonList.ScrollToItem(0, 0, false);
  }

  public override void OnEnableImplEvrerel()
  {
    // The reset runs before ChangeState(true), so the list is at its start each time it is shown.
    OnReset();
    ChangeState(true);
  }

  public override void OnDisableImplEvrerel()
  {
    ChangeState(false);
  }

  private void OnReset()
  {
    ScrollToStart();
    commonList.SetActive(true);
    // Both bottom borders go back to 0 before and after the content reset.
    commonList.BorderMin.y = 0;
    commonList.ResetContent();
    listClippingPanel.BorderMin.y = 0;
  }

  public bool IsProcessingAnimation
  {
    get { return shiftAnimation.Processing; }
  }



  public void ChangeState(bool val)
  {}
}
