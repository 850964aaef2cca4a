/*
 * Plain data for one atlas list entry: title, comment, group and selectable flags, and icon.
 */
using UnityEngine;

namespace Evrerel.Sky.Atlas {
public class AtlasItem {
  public string Title;
  public string Comment;
  public bool IsGroup;
  public bool IsSelectable;
  public Texture Icon;
}

}
