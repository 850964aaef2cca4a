/*
 * Animates a button whose caption changes by fading out, swapping the text and resizing, then
 * fading back in. The CaptionText and WidthLimit setters only record values and raise flags, and
 * Update applies them frame by frame by moving the caption alpha, the button alpha and the width
 * toward their targets. Once the caption and the button are fully shown, a single blink pulses
 * BlinkBackground. While the caption is visible, a shader center value scrolls across the
 * caption's length.
 */
using System;
using UnityEngine;

using Evrerel.MathLib;
using Evrerel.Interface;

public class DynamicButton : Button
{
	private float currentCenter;
	public SpriteText Caption;
	public Sprite9 BlinkBackground;
	
	private bool captionMaterialSet = false;
	private float targetAlpha = 0;
	private float targetWidth = 0;
	
	private float captionLength = 0;
	private float blinkTimer;
	private String captionString;
	
	
	private const float maxBlinkTime = 1;
	private const float growBlinkTime = 0.5f;
	
	
	private void Start()
	{
		Layout(parent);
	}
	
	
	private float targetAlphaCaption = 1;
	private float _widthLimit = 0;
	private float blinkTimePause = 1;
	public float interfaceAnimationSpeed = 1;
	private bool _widthLimitUpdated = false;
	
	private void Update()
	{
		// While the button is invisible, or after the width limit changes, the caption is applied
		// and the width snaps to its target at once instead of animating.
		if (alpha == 0 || _widthLimitUpdated)
		{
			if (!string.IsNullOrEmpty(captionString))
			{
                UpdateCaptionText();
				DesignSize.x = targetWidth;
                _widthLimitUpdated = false;
			}
        }
		// A new caption waits until the fade-out requested by CaptionText brings Caption.alpha to
		// 0. Otherwise the width eases toward targetWidth at 10 × max(gap, 5) units per second, so
		// a gap of 100 moves at 1000/s, and when the width arrives the caption fades back in.
		if (Caption.Text != captionString)
		{
			if (Caption.alpha == 0)
			{
				UpdateCaptionText();
            }
		}
		else if (MathEx.go_to(ref DesignSize.x, targetWidth, 10 * Mathf.Max(Mathf.Abs(targetWidth - DesignSize.x), 5) * Time.deltaTime))
		{
			targetAlphaCaption = 1;
		}

		var captionAlphaArrived = MathEx.go_to(ref Caption.alpha, targetAlphaCaption,  Time.deltaTime * interfaceAnimationSpeed);
		MathEx.go_to(ref alpha, targetAlpha,  Time.deltaTime * interfaceAnimationSpeed);
		
		if (!captionMaterialSet)
		{
            Caption.TextMaterial = Resources.Load("Materials/TextExperiment") as Material;
            Caption.TextMaterial.SetTexture("_MainTex", Caption.font.material.mainTexture);
            Caption.TextMaterial.SetFloat("_Width", 20 * Caption.PixelScale);
            captionMaterialSet = true;
		}
		
		//blink
		if (captionAlphaArrived && targetAlphaCaption == 1 && alpha == 1 && BlinkBackground != null)
		{
			// blinkTimer starts at blinkTimePause when the caption first settles, and Blink fires
			// once, on the frame where the timer falls into (0, deltaTime].
			if (!captionReady)
			{
				blinkTimer = blinkTimePause;
				captionReady = true;
			}
			if (blinkTimer > 0 && blinkTimer <= Time.deltaTime)
			{
				Blink();
			}
			blinkTimer -= Time.deltaTime;
			// blinkTime falls from 1 at 2 per second. Above 0.5 the alpha rises as (1 - t)/0.5,
			// and below it falls as t/0.5, so t = 0.75 and t = 0.25 both give 0.5.
			if (!MathEx.go_to(ref blinkTime, 0, Time.deltaTime * (1 / growBlinkTime)))
			{
				if (blinkTime > growBlinkTime)
				{
					BlinkBackground.alpha = (1 - blinkTime) / growBlinkTime;
				}
				else
				{
					BlinkBackground.alpha = blinkTime / growBlinkTime;
				}
			}
		}
		else
		{
			captionReady = false;
		}
		
		// On a 1920×1080 screen the center advances 480 per second and wraps every 1920, a
		// four-second cycle, and is offset so the caption sits in the middle of that range.
		var space = Mathf.Max(Screen.width, Screen.height) / 4;
		var distance = Mathf.Max(Screen.width, Screen.height);
		if (captionLength != 0 && Caption.alpha != 0)
		{
			currentCenter += Time.deltaTime * space;
			currentCenter = currentCenter.CircleRemainder(distance);
			Caption.TextMaterial.SetFloat("_Center", currentCenter - (distance - captionLength) / 2);
		}
		else
		{
			currentCenter = 0;
		}
    }


    public void SetAlpha(float alphaValue, bool immediately)
    {
        targetAlpha = alphaValue;
        if (immediately)
			alpha = alphaValue;
	}

	public string CaptionText
    {
        set
        {
			if (captionString != value)
			{
				captionString = value;
                targetAlphaCaption = 0;
            }
        }
    }
	
	public float WidthLimit
	{
		set
		{
			if (_widthLimit != value)
			{
                _widthLimit = value;
				_widthLimitUpdated = true;
			}
		}
	}


	private float blinkTime = 0;
	private bool captionReady = false;
	
	public void Blink()
	{
		blinkTime = maxBlinkTime;
	}
	
	
	public void UpdateColorTags(string textColorTag, string normalColorTag, string pressedColorTag)
    {
        normal.GetComponent<Colored>().colorTag = normalColorTag;
        pressed.GetComponent<Colored>().colorTag = pressedColorTag;
        Caption.colorTag = textColorTag;
    }
	
	private void RecalculateWidth()
	{
        // The width is rounded to whole pixels, made even, then capped by _widthLimit, so a limit
        // still at 0 gives the caption a width of 0.
        var captionWidth = EvenSize(WholePixel(Caption.GetTextWidth(Caption.Text)));
		Caption.DesignSize.x = Mathf.Min(captionWidth, _widthLimit);
		targetWidth = get_sufficient_size().x;
	}

	private void UpdateCaptionText()
    {
        Caption.Text = captionString;
        RecalculateWidth();
        // The scaled caption length feeds both the shader's _Length and the scroll offset in
        // Update.
        captionLength = Caption.DesignSize.x * Caption.PixelScale;
        Caption.TextMaterial.SetFloat("_Length", captionLength);
        UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
    }

    public float TargetAlpha { get { return targetAlpha; } }
}
