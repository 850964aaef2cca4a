/*
 * Shows a roll of daily moon-phase items on a curve. Each index is a day offset from the
 * TimeManager date and is built from a shaded moon sprite, a date label and a localized phase name
 * with the illuminated percentage. The curve shape comes from the public coefficients, with one
 * formula for portrait screens and another for landscape, and item size shrinks along it. An item
 * is at full size at progress 1.5 / VisibleCount (0.3 with 5 slots), which is where OnItemClick
 * scrolls the clicked item.
 */
using UnityEngine;
using System;
using Evrerel;
using Evrerel.Sky;
using Evrerel.Interface;
using static Evrerel.Sky.Objects;
using Evrerel.StarWalk;

public class MoonRoll : CurveRoll
{
	public string textColorTag;

	private float spriteSize; 
	private const int mainPos = 1;
		
	private Vector2 moonSize = Vector2.zero;

	public float MoonOffset;
	public float MoonCoef;
	public float CurveCoefV1 = 0.9f;
	public float CurveCoefV2 = 0.35f;
	public float CurveCoefV3 = 2.45f;
	public float CurveCoefV4;
	public float CurveCoefH1 = 1.75f;
	public float CurveCoefH2 = 0.28f;
	public float CurveCoefH3 = 2.45f;
	public float CurveCoefH4;

	public float alphaCoef1 = 1f;
	public float alphaCoef2 = 0.9f;

	/// <summary>
	/// Text size is 15 points, scaled down when the parent's shorter side is under 640 points, then
	/// rounded; e.g. 480 gives 15 * 0.75 = 11.25, which rounds to 11.
	/// </summary>
	private float CalcBaseCharacterSize()
	{
		Vector2 parent_size = parent.get_size(true); 
		float s = Mathf.Min(parent_size.x, parent_size.y);
		float min_scale = Mathf.Min(1f, s / 640);
		
		float size = Mathf.Floor(15 * min_scale + 0.5f);
		return size;
	}
		
	public override void OnLayout()
	{
		// Rounds MoonCoef / 6 to the nearest multiple of 22.5, with a minimum of 22.5; e.g.
		// MoonCoef 300 gives 50, which becomes 45. Each item is a square made of the sprite plus
		// two text heights. This runs before base.OnLayout because CreateItem reads these sizes.
		spriteSize = MoonCoef / 6;
		spriteSize = Mathf.Max (1, (int)((spriteSize / 22.5f) + 0.5f)) * 22.5f;
		moonSize = Vector2.one * (spriteSize + 2 * CalcBaseCharacterSize());
		base.OnLayout();
	}

	/// <summary>
	/// Maps the phase angle to a number from 1 to 24. Narrow 14-degree bands around 0, 270, 180 and
	/// 90 degrees give 1, 7, 12 and 19, and each range between them is split into steps; e.g. 300
	/// degrees gives 6 - floor(23 / 15.3) = 5.
	/// </summary>
	int MoonNum(double angle)
	{
		double deg_angle = Evrerel.MathLib.MathEx.Remainder(angle * (180 / Math.PI), 360);
		
		if(deg_angle <= 7 || deg_angle > 353)
			return 1;
		
		if(deg_angle <= 353 && deg_angle > 277)
			return 6 - (int)Math.Floor((deg_angle - 277) / 15.3);
		
		if(deg_angle <= 277 && deg_angle > 263)
			return 7;
		
		if(deg_angle <= 263 && deg_angle > 187)
			return 11 - (int)Math.Floor((deg_angle - 187) / 19.0);
		
		if(deg_angle <= 187 && deg_angle > 173)
			return 12;
		
		if(deg_angle <= 173 && deg_angle > 97)
			return 18 - (int)Math.Floor((deg_angle - 97) / 12.7);
		
		if(deg_angle <= 97 && deg_angle > 83)
			return 19;
		
		if(deg_angle <= 83 && deg_angle > 7)
			return 24 - (int)Math.Floor((deg_angle - 7) / 15.3);
		
		return 1;
	}
	
	string MoonName(int num, double angle)
	{
		// Groups the 24 numbers into 8 phase indices for the localization tag; e.g. 5 falls in the
		// range 2 to 6, giving index 5.
		int index = 0;
		switch(num)
		{
		case 1: index = 4; break;
		case 2: case 3: case 4: case 5: case 6: index = 5; break;
		case 7: index = 6; break; 
		case 8: case 9: case 10: case 11: index = 7; break;
		case 12: index = 0; break;
		case 13: case 14: case 15: case 16: case 17: case 18: index = 1; break;
		case 19: index = 2; break;
		case 20: case 21: case 22: case 23: case 24: index = 3; break;
		default: index = -1; break;
		}
		// The illuminated percentage is rounded to the nearest whole number.
		return Localization.Localize(MoonPhaseTag(index)) + " (" + (int)(SkyObject.IlluminatedFraction(angle) * 100 + 0.5) + "%)";
	}

	string MoonPhaseTag(int moonPhaseIndex)
	{
		// At latitudes of 0 or below, the index is mirrored as (8 - i) % 8, so 1 becomes 7 and 5
		// becomes 3, while 0 and 4 stay the same.
		if (SkyCore.navigator.GetObserver().CurrentLocation.Latitude <= 0)
		{
			moonPhaseIndex = ((8 - moonPhaseIndex) % 8);
		}
		return "MOON_PHASE_" + moonPhaseIndex;
	}
			
	public override Control CreateItem(int index)
	{
		// Index 1 is the current TimeManager day, and lower and higher indices are earlier and
		// later days. The container is named by that day offset.
		double day = TimeManager.Instance.JD + index - 1;
		double today = TimeUtils.StartOfToday();

		// Shows "Today" when the day falls within the day that starts at StartOfToday; otherwise
		// it shows a formatted date.
		string strText1 = (day >= today && day < today + 1) ? Localization.Localize("Today") : SkyliveScript.FormatDate(day);

		SolarObject moon = SkyCore.objects.SolarObjectByTag("Moon");
		
		double moon_angle = moon.GetPhaseAngleAtTransitTime(Objects.sun, day, SkyCore.navigator);
		int num = MoonNum(moon_angle);
		
		GameObject container = new GameObject((index - 1).ToString());
		ScalingPanel panel = container.AddComponent<MoonScalingPanel>();
		
		Sprite sprite = new GameObject("sprite").AddComponent<Sprite>();
		sprite.transform.parent = panel.transform;
		sprite.SetMaterial((Material)UnityEngine.Object.Instantiate(Resources.Load("Materials/Interface/MoonPhase")));
		sprite.uv_width = 1;
		sprite.uv_height = 1;
		sprite.uv_size = Vector2.one;
		sprite.Anchor = new Control.anchor[]{Control.anchor.CENTER, Control.anchor.MAX_SIDE};
		sprite.DesignSize = Vector2.one * spriteSize;
		// The light direction for the shading material comes from the phase angle in radians.
		Vector3 light = new Vector3(Mathf.Sin((float)moon_angle), 0, Mathf.Cos((float)moon_angle));
		sprite.material.SetVector("_Light", light);
		
		SpriteText label1 = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Text"))).GetComponent<SpriteText>();
		label1.transform.parent = panel.transform;
		label1.transform.position = -Vector3.forward / 2;
		label1.BaseCharacterSize = CalcBaseCharacterSize();
		label1.Text = strText1;
		label1.Anchor = new Control.anchor[]{Control.anchor.CENTER, Control.anchor.MIN_SIDE};
		label1.colorTag = textColorTag;
		
		SpriteText label2 = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Text"))).GetComponent<SpriteText>();
		label2.transform.parent = panel.transform;
		label2.transform.position = -Vector3.forward / 2;
		label2.Text = MoonName(num, moon_angle);
		label2.BaseCharacterSize = CalcBaseCharacterSize();
		label2.Anchor = new Control.anchor[]{Control.anchor.CENTER, Control.anchor.MIN_SIDE};
		label2.colorTag = textColorTag;
		
		// Equal left and right borders center the sprite across the item's width.
		sprite.BorderMax = new Vector2((moonSize.x - spriteSize) / 2f, 0);
		sprite.BorderMin = new Vector2((moonSize.x - spriteSize) / 2f, 0);
		
		// Each label gets half the height left over after the sprite. label1 is offset by one
		// character size from the edge both labels anchor to, so the two sit on separate lines.
		float label_height = (moonSize.y - spriteSize) / 2;
		label1.DesignSize = new Vector2(label1.GetTextWidth(label1.Text), label_height);
		label2.DesignSize = new Vector2(label2.GetTextWidth(label2.Text), label_height);
		label1.BorderMin = new Vector2(0, label2.BaseCharacterSize);

		// InitialSize lets the scaling panel scale the whole item to the size the curve assigns.
		panel.InitialSize = moonSize;

		// Alpha is set at creation, so new items start with the same fade that Update applies.
		SetItemAlpha(index, panel);

		UIUtils.ChangeStyleRecursively (panel.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		return panel;
	}
	
	public override void OnItemClick(int index)
	{
		// Ends the glide at scrollPosition index - 1, which places the clicked item at progress
		// 1.5 / VisibleCount, where CurveSize gives full size.
		ScrollToItem(index - 1, true);
	}
		
	public override UnityEngine.Vector2 CurveOffset(float progress)
	{
		// Reverses progress and bends it with exponent 1.2667 around 0.1, keeping the sign; e.g.
		// progress 0.9 maps to 0.1, and progress 0 maps to 0.9^1.2667 + 0.1 ≈ 0.975.
		float dy = 1 - progress;
		dy -= 0.1f;
		float sgn = Mathf.Sign(dy);
		dy = sgn * Mathf.Pow(Mathf.Abs(dy), 1.2666667f);
		dy = dy + 0.1f;

		// On portrait screens, x follows dy linearly and y is a power curve. On landscape screens,
		// x is a power curve and y falls from the control's height in points as dy grows.
		if(Screen.width < Screen.height)
		{
			float x = CurveCoefV1 * dy * MoonCoef + CurveCoefV4;
			float y = 2 * Mathf.Pow(Mathf.Abs(dy - CurveCoefV2), CurveCoefV3) * MoonCoef + MoonOffset;
			return new Vector2(x, y);
		}
		else
		{
			float x = MoonOffset - CurveCoefH1 * Mathf.Pow(Mathf.Abs(dy - CurveCoefH2), CurveCoefH3) * MoonCoef;
			float y = size.y / PixelScale - dy * MoonCoef + CurveCoefH4;
			return new Vector2(x, y);
		}
	}
		
	public override Vector2 CurveSize(float progress)
	{
		// Each slot further along the curve scales by 0.72, with full size at progress 1.5 /
		// VisibleCount; e.g. with 5 slots, progress 0.5 gives 72%.
		return moonSize * Mathf.Pow(0.72f, progress * VisibleCount - 1.5f);
	}


	private void SetItemAlpha(int index, Control item )
	{
		if (item == null) {
			return;
		}
		// Fades items before the focused one. With the default coefficients, index scrollPosition
		// - 1 gets alpha 0, scrollPosition gets 0.1, and scrollPosition + 1 or later is fully
		// opaque.
		float t = index - scrollPosition + 1;
		float target_alpha = Mathf.Clamp01 (t * alphaCoef1 - alphaCoef2);
		if (item.alpha != target_alpha) {
			item.alpha = target_alpha;
		}


	}

	public override void Update ()
	{
		base.Update ();

		// Refreshes alpha every frame for the VisibleCount indices starting at
		// floor(scrollPosition). GetItem returns null for indices that are not laid out, and
		// SetItemAlpha skips those.
		for (int i = 0; i != VisibleCount; ++i) {
			int index = Mathf.FloorToInt (i + scrollPosition);
			SetItemAlpha (index, GetItem (index));
		}
	}
}
