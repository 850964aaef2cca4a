/*
 * Turns the size that layout assigns into a transform scale relative to InitialSize, then resets
 * its own size to InitialSize so children lay out at design size.
 */
using UnityEngine;

namespace Evrerel.Interface
{

public class ScalingPanel : Control
{
	public ScalingPanel()
	{
	}

	public override Vector2 get_size(bool in_points)
	{
		return new Vector2(InitialSize.x * gameObject.transform.localScale.x, InitialSize.y * gameObject.transform.localScale.y)
			* (in_points ? 1 : PixelScale);
	}
			
	public override void OnLayout()
	{
		if(InitialSize == Vector2.zero)
			return;
		
		// A zero width or height falls back to the other axis's ratio; e.g. InitialSize (100, 50)
		// and size (200, 0) at pixel scale 1 give a scale of 2 on both axes.
		float sx = size.x > 0 ? size.x / PixelScale / InitialSize.x : size.y / PixelScale / InitialSize.y;
		float sy = size.y > 0 ? size.y / PixelScale / InitialSize.y : sx;

		gameObject.transform.localScale = new Vector3(sx, sy, 1);

		size = InitialSize * PixelScale;
	}
}

}
