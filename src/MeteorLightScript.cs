/*
 * Defines the pooled meteor light scripts. The base class holds the Light model and style that
 * MeteorsScript assigns, and the big variant draws a head point plus a 16-sample trailing line.
 * Each frame, the big meteor records its head position into a ring buffer, rebuilds the tail mesh
 * while the head has been visible within the last 16 frames, and pushes colour only when it
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;

using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;
using Light = Evrerel.Sky.Meteor.Light;

using Evrerel.StarWalk;

public abstract class BaseMeteorLightScript : MonoBehaviour
{
    public Light Light { get; set; }
    public float LineWidth { get; set; }
    public Color Color { get; set; }

    public virtual void PrepareForReuse()
    {
    }
}
public class BigMeteorLightScript : BaseMeteorLightScript
{
    private int tailLength = 16;
	public PlainLineMesh tail;
    public MeteorLightPointObject point;

    private SortedDictionary<int, Vector3D> tailPath = new SortedDictionary<int, Vector3D>();
    private int tailStart = 0;
    private int tailWasVisible = 0;
	private bool tailInit = false;
	
	private Color lastColor;
	       
    void Update()
    {
        if (Light == null)
            return;

        var light = Light;
        var pos = light.headPosition;
        // Width grows for heads near the origin: at |pos| = 1024 the factor is 1 + 100/1024·40 ≈
        // 4.9, and at 52224 it is about 1.08.
        var lineWidth = LineWidth* (1f + MeteorsScript.BIG_METEOR_TRAJECTORY_STRETCH / pos.magnitude * 40);
        tail.lineWidth = lineWidth;
        point.PixelSize = lineWidth;
		
        transform.localPosition = pos;
        bool visible = IsVisible(pos);
        if (visible)
            tailWasVisible = tailLength;

        tailPath[tailStart] = pos;

        if (tailWasVisible > 0)
        {
			// The first visible frame fills every ring slot with the head, so all keys exist and
			// the tail starts collapsed.
			if (!tailInit)
			{
				tailInit = true;
				for (int i = 0; i < tailLength; ++i)
				{
					tailPath[i] = pos;
				}
			}
            // from is the slot after tailStart, which holds the oldest sample.
            tail.GenerateMesh(tailPath, (tailStart+1)%tailLength, tailLength, pos);
		}
        tailStart++;
        tailStart = tailStart % tailLength;
        tailWasVisible--;
        if (tailWasVisible < 0) tailWasVisible = 0;
        
		Color color = GetColor(Light.alpha);
        if (color != lastColor)
        {
            lastColor = color;
            tail.lineColor = lastColor;
            point.UpdateColor(lastColor);
        }
    }
    
	public override void PrepareForReuse()
	{
		// A reused script refills its tail from its new position, and no tail mesh is rebuilt
		// until its head is visible.
		tailInit = false;
		tailWasVisible = 0;
	}
	
	bool IsVisible(Vector3 direction)
	{
		return SkyCore.skyViewer.GetVisibility(direction, 0);
	}
	
	Color GetColor(float alpha)
	{
		var clr = Color;
	    clr.a *= alpha;
	    return clr;
	}
}
