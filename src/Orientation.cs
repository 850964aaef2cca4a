/*
 * Polls the screen size each frame and raises OrientationChanged when width or height differs from
 * the last recorded values, so any resize counts, not only a rotation.
 */
using System;
using UnityEngine;

public class Orientation : Singleton<Orientation>
{
	private const int UNDEFINED_SIZE = -1;
	
	private int _previousScreenWidth = UNDEFINED_SIZE;
	private int _previousScreenHeight = UNDEFINED_SIZE;

	protected Orientation()
	{
	}

	#region Events
	public event Action OrientationChanged;
	#endregion

	#region MonoBehaviours
	private void Update()
	{
		int width = Screen.width;
		int height = Screen.height;
		if
		(
			width != _previousScreenWidth ||
			height != _previousScreenHeight
		)
		{
			// The first frame only records a baseline, so no event fires at startup.
			if
			(
				_previousScreenWidth != UNDEFINED_SIZE &&
				_previousScreenHeight != UNDEFINED_SIZE
			)
			{
				OrientationChanged.Raise();
			}
			// Stored after raising, so handlers still see the previous size in these fields.
			_previousScreenWidth = width;
			_previousScreenHeight = height;
		}
	}
	#endregion
}
