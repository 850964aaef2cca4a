/*
 * Surface subtype exposing an animation-end callback and a read-only progress value.
 */
using System;
using UnityEngine;
using Evrerel.StarWalk;

public class AnimatedSurface : BaseSurface
{
	public System.Action animationEnded;
	public virtual float Progress { get; private set; }
}
