/*
 * Runs a paged intro whose slides come from an IntroSlideView. The next button advances a slide
 * and disables itself until the view reports the new slide open, which enables it again. Which
 * buttons show depends on the current slide. On the location slide, the next button waits until a
 * location is set and the pick panel is closed. The close button shows only on the bundle slide.
 * Layout fades the clip panel's edges around the centred slide. A subclass lays out its picture
 * blocks for the current orientation every frame.
 */
using System;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.LocationService;
using Evrerel.Service;

public class IntroMultipage : Intro
{
	public IntroSlideView slideView;
	public FadeClippingPanel clipPanel;
	public Button nextButton;
	public Control backgroundBlur;
	public Control backgroundPicture;

	public override void Awake()
	{
		base.Awake();

		// Assigned here and cleared in OnDestroy, so the slide view stops calling into this intro
		// once it is destroyed.
		slideView.OnSlideOpen = OnSlideChanged;
	}

	public override void Start()
	{
		base.Start();

		locationBlock.TuneSpaces(false);
		notificationsBlock.TuneSpaces(false);
		bundleBlock.TuneSpaces(false);

		if (nextButton != null)
		{
			nextButton.OnButtonClick += OnButtonPressed;
			nextButton.SetActive(false);
		}
	}

	public override void OnDestroy()
	{
		if (nextButton != null)
		{
			nextButton.OnButtonClick -= OnButtonPressed;
		}
		slideView.OnSlideOpen = null;

		base.OnDestroy();
	}

	public override void OnLayout()
	{
		base.OnLayout();

		if (clipPanel != null)
		{
			// Example: a width of 1000 and a slide of 300 give fades of min(350, 300) = 300 and a
			// clip width of min(1000, 900) = 900, which is up to one neighbouring slide on each
			// side.
			float fade = Mathf.Min((size.x - slideView.size.x) / 2, slideView.size.x);
			clipPanel.leftFade = fade;
			clipPanel.rightFade = fade;
			clipPanel.DesignSize.x = Mathf.Min(size.x, 3 * slideView.size.x);
		}
	}

	public override void WillOpen()
	{
		base.WillOpen();

		slideView.Init();
		UpdateButtons();
	}

	protected override void OnButtonPressed(Button button)
	{
		if (button == nextButton)
		{
			slideView.Next();
			// Stays disabled until OnSlideChanged reports that the next slide has opened.
			nextButton.enabled = false;
		}
		else
		{
			base.OnButtonPressed(button);
		}
	}

	protected override void UpdateButtons()
	{
		base.UpdateButtons();

		if (slideView.IsLocationSlide)
		{
			bool isPickButtonPressed = LocationIsSet;
			bool isPannelAnimationInProcess = locationPickPanel != null && (locationPickPanel.IsOpened || locationPickPanel.IsAnimating);
			// Only ever turns the button on. Once it is shown, nothing on this slide hides it
			// again.
			if (isPickButtonPressed && !nextButton.isActiveAndEnabled && !isPannelAnimationInProcess)
			{
				nextButton.SetActive(true);
			}
		}
		else
		{
			// Off the location slide, next and close are complementary: the bundle slide shows
			// close instead of next.
			nextButton.SetActive(!slideView.IsBundleSlide);
		}
		closeButton.SetActive(slideView.IsBundleSlide);
	}

	private void OnSlideChanged(int index)
	{
		nextButton.enabled = true;
	}

	protected override void InitializeTexts()
	{
		base.InitializeTexts();

		nextButton.SetAllCaptions(Localization.Localize("INTRO_BUTTON_NEXT", "intro"));

		closeButton.SetAllCaptions(Localization.Localize("INTRO_BUTTON_CLOSE", "intro"));
	}

	public void SwitchBackground(bool blur = true)
	{
		if (blur)
		{
			if(backgroundBlur != null)
			{
				backgroundBlur.SetActive(true);
				backgroundPicture.SetActive(false);
				locationBlock.SetButtonsColor(!blur);
				notificationsBlock.SetButtonsColor(!blur);
				bundleBlock.SetButtonsColor(!blur);
			}
		}
		else
		{
			if(backgroundPicture != null)
			{
				backgroundBlur.SetActive(false);
				backgroundPicture.SetActive(true);
				locationBlock.SetButtonsColor(!blur);
				notificationsBlock.SetButtonsColor(!blur);
				bundleBlock.SetButtonsColor(!blur);
			}
		}
	}

	protected override string ConvertTag(string baseTag)
	{
		return baseTag.Replace("%MODE%", "PAGE3");
	}
}

public class IntroMultipagePictures : IntroMultipage
{
	public override void Update()
	{
		base.Update();

		ApplyOrientation(size.y > size.x);
	}

	/// <summary>
	/// Expects all three blocks to be IntroBlockPicture instances.
	/// </summary>
	private void ApplyOrientation(bool isPortrait)
	{
		(locationBlock as IntroBlockPicture).ApplyOrientation(isPortrait);
		(notificationsBlock as IntroBlockPicture).ApplyOrientation(isPortrait);
		(bundleBlock as IntroBlockPicture).ApplyOrientation(isPortrait);
	}

}
