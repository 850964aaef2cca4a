/*
 * Moon item panel that fades its text labels according to their position on the curve, reaching
 * full opacity at progress 0.3.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel;
using Evrerel.Interface;
using Evrerel.StarWalk;

public class MoonScalingPanel : ScalingPanel, ICurveRollItem
{
	private Control[] textControls;
	public MoonScalingPanel()
	{
	}

	void InitTextControls()
	{
		// SpriteText children are collected once, on the first progress change, and then reused.
		if (textControls == null) {
			List<Control> spriteTexts = new List<Control>();

			foreach (Transform child in transform) {
				var t = child.gameObject.GetComponent<SpriteText> ();
				if (t != null) {
					spriteTexts.Add (t);
				}
			}
			textControls = spriteTexts.ToArray ();
		}
	}
	void ICurveRollItem.VisualProgressDidChanged (float visualProgress)
	{
		InitTextControls ();
		if (textControls != null) {
			for (int i = 0; i < textControls.Length; i++) {
				float halfPiWidth = 0.3f;
				// Fades five times faster before 0.3 than after it; e.g. progress 0.1 gives alpha
				// 0 and progress 0.7 gives alpha 0.4.
				float t = Mathf.Abs (visualProgress - halfPiWidth);
				if (visualProgress > halfPiWidth) {
					t *= 1.5f;
				} else {
					t *= 5;
				}
				textControls [i].alpha = Mathf.Clamp01 (1 - t);
			}
		}


	}
}
