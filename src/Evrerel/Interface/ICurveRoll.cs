/*
 * Declares index-keyed item creation, destroy checks and clicks, curve functions that map a float
 * progress to a Vector2 offset and size, and a progress hook for items.
 */
using UnityEngine;

namespace Evrerel.Interface
{
  public interface ICurveRoll
  {
    Control CreateItem(int index);
    bool WillItemDestroy(Control ctrl, int index);
    void OnItemClick(int index);

    Vector2 CurveOffset(float progress);
    Vector2 CurveSize(float progress);
  }

  public interface ICurveRollItem
  {
    void VisualProgressDidChanged(float visualProgress);
  }
}
