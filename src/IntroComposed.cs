using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.LocationService;
using Evrerel.Service;
#if !UNITY_WEBGL
using Facebook.MiniJSON;
#endif
#if UNITY_IPHONE || UNITY_IOS
using UnityEngine.iOS;
#endif

public class IntroComposed : Intro
{
	[SerializeField]
	private Control mainBlock;
	[SerializeField]
	private SpriteText title;

	public override void Start()
	{
		base.Start();

		locationBlock.TuneSpaces(true);
		notificationsBlock.TuneSpaces(true);
		bundleBlock.TuneSpaces(true);

		UpdateBlockAvailability();
		closeButton.SetActive(LocationIsSet);
		UpdateCloseButtonWidth();
	}

	public override void Update()
	{
		base.Update();

		bool isPortrait = size.y > size.x;
		mainBlock.Anchor[(int)Control.idx.Y] = Control.anchor.CENTER;
		mainBlock.Anchor[(int)Control.idx.X] = isPortrait ? Control.anchor.CENTER : Control.anchor.SIDE_RIGHT;
		mainBlock.BorderMax.y = isPortrait ? 0 : title.DesignSize.y;

		closeButton.Anchor[(int)Control.idx.X] = isPortrait ? Control.anchor.CENTER : Control.anchor.SIDE_LEFT;

		locationBlock.BorderMax.y = 0;
		notificationsBlock.BorderMax.y = locationBlock.BorderMax.y + locationBlock.DesignSize.y;
		if (!ShouldShowNotificationsBlock)
		{
			notificationsBlock.SetActive(false);
			notificationsBlock.DesignSize.y = 0;
		}
		bundleBlock.BorderMax.y = notificationsBlock.BorderMax.y + notificationsBlock.DesignSize.y;
		mainBlock.DesignSize.y = locationBlock.DesignSize.y + notificationsBlock.DesignSize.y + bundleBlock.DesignSize.y;
	}

	protected override void UpdateButtons()
	{
		base.UpdateButtons();

		closeButton.SetActive(LocationIsSet);
		if (locationBlock.Done && notificationsBlock.Done && bundleBlock.Done)
		{
			closeButton.SetAllCaptions(Localization.Localize("INTRO_BUTTON_DONE", "intro"));
			UpdateCloseButtonWidth();
		}
	}

	private void UpdateCloseButtonWidth()
	{
		SpriteText buttonText = closeButton.GetComponentInChildren<SpriteText>(true) as SpriteText;
		if (buttonText == null)
		{
			return;
		}
		closeButton.DesignSize.x = buttonText.RealTextWidth;
	}

	protected override void InitializeTexts()
	{
		locationBlock.CapitalizeTitle = true;
		notificationsBlock.CapitalizeTitle = true;
		bundleBlock.CapitalizeTitle = true;
		base.InitializeTexts();

		title.Text = Localization.Localize("INTRO_TITLE", "intro").Replace("Star Walk 2", "Star\u00A0Walk\u00A02");
		closeButton.SetAllCaptions(Localization.Localize("INTRO_BUTTON_SKIP", "intro"));
	}

	protected override string ConvertTag(string baseTag)
	{
		return baseTag.Replace("%MODE%", "PAGE1");
	}
}
