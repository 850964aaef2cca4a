/*
 * Declares a base surface with a read-only progress value and a callback field for the end of an
 * animation.
 */
using System;
using UnityEngine;
namespace Evrerel.Sky
{
  /// <summary>
  /// Animated surface
  /// </summary>
  public class AnimatedSurface : BaseSurface
  {
    public virtual float Progress { get; private set; }
    public Action animationEnded;
  }
}
