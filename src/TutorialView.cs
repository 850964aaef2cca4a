/*
 * Shows a swipeable tutorial panel built from a JSON list of slides in streaming assets. Each open
 * drops slides whose feature is unavailable, turns the rest into slide info with image paths under
 * a prefix, and hands the array to the slide view. The slide view reports back through callbacks:
 * a slide was opened, a button was clicked, and whether a slide's button is active. Opened slides
 * are tracked per slide, and once all are seen the skip label becomes close. Closing logs a skip
 * with the current slide or a finished close, and a screen-derived pixel scale is forced onto
 * child controls.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Metrics;
using Evrerel.StarWalk;

using UnityEngine;

public class TutorialView : Panel {
	[SerializeField]
	private Button skipButton;

	[SerializeField]
	private SpriteText skipButtonTitle;

	[SerializeField]
	private TutorialSlideView slideView;
	[SerializeField]
	private FadeClippingPanel clipPanel;
	[SerializeField]
	private PageIndicator pageIndicator;
	public string configName = "tutorial.json";
	public string imagePathPrefix = "Textures/Interface/Tutorial";
	/// <summary>
	/// One flag per loaded slide, in slideData order. It is rebuilt on every FillSlideData and
	/// indexed by slide number in OnSlideOpened.
	/// </summary>
	private List<bool> viewedSlides;

	private float tutorialPixelScale = 2;

	public TutorialView() : base() {
	}

	public override void Awake() {
		base.Awake();
		// The shorter screen side is divided by 320 and floored. For example, 1080x1920 gives
		// 1080/320 = 3.375, which becomes 3. A shorter side under 320 gives 0.
		tutorialPixelScale = Mathf.Floor(Mathf.Min(Screen.width, Screen.height)/320);
		NotificationScript.Instance.OnRegisterNotificationStateChanded += OnRegisterNotificationStateChanded;
	}

	public override void OnDestroy() {
		if (Singleton<NotificationScript>.HasInstance) {
			NotificationScript.Instance.OnRegisterNotificationStateChanded -= OnRegisterNotificationStateChanded;
		}
		base.OnDestroy();
	}

	void Start() {
		forcedScale = tutorialPixelScale;
		Control[] ctrls = GetComponentsInChildren<Control>();
		for (int i = 0; i < ctrls.Length; i++)
			ctrls[i].forcedScale = tutorialPixelScale;

		Layout();
	}

	void FillSlideData(string name) { 
		List<TutorialSlideInfo> slideData = new List<TutorialSlideInfo>();
		viewedSlides = new List<bool>();
		// If no text loads, the slide view still receives an empty array and viewedSlides stays
		// empty.
		string text = Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, name));
		if (text != null) {
			List<object> list = Json.Deserialize(text) as List<object>;
			if (list != null) {
				foreach (var o in list) {
					var data = o as Dictionary<string,object>;
					// Entries that are not JSON objects are logged and skipped without adding a
					// flag.
					if (data == null) {
						Debug.Log(string.Format("TutorialView.FillSlideData: name = {0} can't parse item: {1}", name, o));
						continue;
					}
					object titleObject;
					data.TryGetValue("title", out titleObject);
					string title = titleObject as string;
					// Entries with a missing title or an unavailable feature are dropped entirely,
					// so slide indices can differ from positions in the JSON list.
					if (!IsAvailabe(title)) {
						continue;
					}
					object imageName;
					data.TryGetValue("image", out imageName);
					string imagePath = imageName as string;
					object iconName;
					data.TryGetValue("icon", out iconName);
					string iconPath = iconName as string;
					object textsObject;
					data.TryGetValue("texts", out textsObject);
					List<object> texts = textsObject as List<object>;
					// A missing texts array yields an empty body list. Non-string items become
					// null entries.
					List<string> bodies = new List<string>(texts == null ? 0 : texts.Count);
					for (int i = 0; texts != null && i < texts.Count; ++i) {
						bodies.Add(texts[i] as string);
					}
					object buttonObject;
					data.TryGetValue("button", out buttonObject);
					string buttonTitle = null;
					string buttonIconPath = null;
					string buttonAction = null;
					var buttonData = buttonObject as Dictionary<string, object>;
					if (buttonData != null) {
						object buttonTitleObject;
						buttonData.TryGetValue("title", out buttonTitleObject);
						buttonTitle = buttonTitleObject as string;
						object buttonIconPathObject;
						buttonData.TryGetValue("icon", out buttonIconPathObject);
						buttonIconPath = buttonIconPathObject as string;

						object buttonActionObject;
						buttonData.TryGetValue("action", out buttonActionObject);
						buttonAction = buttonActionObject as string;
					}
					// Empty or missing image and icon names give null paths. Otherwise the name is
					// combined with the prefix, so "a.png" becomes a path under
					// Textures/Interface/Tutorial.
					TutorialSlideInfo tsi = new TutorialSlideInfo { 
						titleStringTag = title,
						imagePath = string.IsNullOrEmpty(imageName as string) ? null : Path.Combine(imagePathPrefix, imagePath),
						iconPath = string.IsNullOrEmpty(iconName as string) ? null : Path.Combine(imagePathPrefix, iconPath),
						mainTextStringTags = bodies == null ? null : bodies.ToArray(),
						buttonTitleTag = buttonTitle,
						buttonIconPath = string.IsNullOrEmpty(buttonIconPath) ? null : Path.Combine(imagePathPrefix, buttonIconPath),
						ButtonAction = buttonAction
					};
					slideData.Add(tsi);
					viewedSlides.Add(false);
				}
			}
		}
		slideView.slideData = slideData.ToArray();
	}

	private bool IsAvailabe(string title) {
		if (string.IsNullOrEmpty(title)) {
			return false;
		}
		// Slide 11 is always hidden, slide 12 needs speech recognition, and untitled-in-list
		// titles fall through to shown.
		switch (title) {
		case "tutorial_slide_1_title":
		case "tutorial_slide_2_title":
			return SkyCore.spotterSwitcher.IsAvailable;
		case "tutorial_slide_11_title":
			return false;
		case "tutorial_slide_12_title":
			return SpeechRecognition.Instance.isAvailable();
		case "tutorial_slide_13_title":
			return true;
		default:
			return true;
		}
	}

	private bool hasSeenAll = false;
	/// <summary>
	/// The setter refreshes the skip label only when the value actually changes.
	/// </summary>
	private bool HasSeenAll {
		get {
			return hasSeenAll;
		}
		set {
			if (value != hasSeenAll) {
				hasSeenAll = value;
				UpdateButton();
			}
		}
	}
	
	private void OnSlideOpened(int index) {
		viewedSlides[index] = true;
		pageIndicator.curPage = index;
		// Every flag is rechecked on each opening, so HasSeenAll becomes true only after each
		// remaining slide has been opened once.
		bool hsa = true;
		for (int i = 0; i < viewedSlides.Count; i++) {
			if (!viewedSlides[i])
				hsa = false;
		}
		HasSeenAll = hsa;
		// This pass includes inactive children, unlike Start and WillOpen, so controls on newly
		// shown slides also get the scale.
		Control[] ctrls = GetComponentsInChildren<Control>(true);
		for (int i = 0; i < ctrls.Length; i++)
			ctrls[i].forcedScale = tutorialPixelScale;
	}

	private void OnSlideButtonClicked(string action) {
		Audio.PlayClick();
		switch (action) {
		case "turn_on_notifications":
			// The first press asks for registration. Later presses open system settings if that is
			// possible, and otherwise do nothing.
			if (!NotificationScript.Instance.IsAskedForRegistration) {
				Analytics.LogEvent("Settings", "NotificationsRegister", "Tutorial");
				NotificationScript.Instance.RegisterForNotifications();
			} else if (OpenURLManager.Instance.CanOpenSettings()) {
				Analytics.LogEvent("Settings", "NotificationsSettings", "Tutorial");
				OpenURLManager.Instance.OpenSettings();
			}
			break;
		}
	}

	private bool IsSlideButtonActive(string action) {
		switch (action) {
		case "turn_on_notifications":
			// The button stays active only while notifications are not registered. Unknown actions
			// are never active.
			return !NotificationScript.Instance.IsRegisteredNotifications;
		default:
			return false;
		}
	}

	private void OnRegisterNotificationStateChanded() {
		slideView.UpdateButton(slideView.CurrentSlide);
	}

	private void OnSkipButton(Button who) {
		Audio.PlayClick();
		CloseTutorial();
	}

	private void CloseTutorial() {
		if (!HasSeenAll) {
			Analytics.LogEvent(GetType().Name, "Skip", slideView.CurrentSlide.ToString());
		} else {
			Analytics.LogEvent(GetType().Name, "Close");
		}
		Close();
	}

	private void UpdateButton() {
		if (skipButtonTitle != null) {
			if (HasSeenAll) {
				skipButtonTitle.Text = Localization.Localize("close");
			} else {
				skipButtonTitle.Text = Localization.Localize("Skip");
			}
		}
	}

	public override void OnLayout() {
		if (clipPanel != null) {
			var designSize = get_size();
			// The fade is half the space beside the slide, capped at one slide width. For example,
			// a 1200-wide panel with a 320 slide gives min(440, 320) = 320, and the clip width is
			// min(1200, 960) = 960.
			float fadeWidth = Mathf.Min((designSize.x - slideView.get_size().x)/2f, slideView.get_size().x);
			clipPanel.leftFade = fadeWidth;
			clipPanel.rightFade = fadeWidth;
			clipPanel.DesignSize.x = Mathf.Min(get_size().x, slideView.get_size().x * 3f);
		}
		if (pageIndicator != null) {
			var designSize = get_size();
			// Landscape pins the indicator to the bottom. Portrait raises it by the skip button's
			// height minus half the indicator's height.
			if (designSize.x > designSize.y)
				pageIndicator.BorderMin.y = 0;
			else if (skipButton != null)
				pageIndicator.BorderMin.y = skipButton.get_size().y - pageIndicator.DesignSize.y / 2;
		}
	}

	public override void WillOpen() {
		base.WillOpen();
		skipButtonTitle.Text = Localization.Localize("Skip");
		skipButton.OnButtonClick = OnSkipButton;
		slideView.OnSlideOpen = OnSlideOpened;
		slideView.OnButtonClicked = OnSlideButtonClicked;
		slideView.IsButtonActive = IsSlideButtonActive;
		// The name is reset on every open, replacing any value set in the inspector.
		configName = "tutorial.json";
		FillSlideData(configName);
		// The page count must come after FillSlideData, because it reads the rebuilt flag list.
		pageIndicator.pageCount = viewedSlides.Count;
		slideView.Init();
		UpdateButton();
		// Runs after Init, so the requested slide is set on a slide view that is already
		// initialized.
		SetCustomPage();
		Control[] ctrls = GetComponentsInChildren<Control>();
		for (int i = 0; i < ctrls.Length; i++)
			ctrls[i].forcedScale = tutorialPixelScale;
	}



	/// <summary>
	/// Only the skip and slide-open callbacks are cleared here. The button click and active
	/// callbacks stay assigned until the next WillOpen overwrites them.
	/// </summary>
	public override void DidClose() {
		skipButton.OnButtonClick = null;
		slideView.OnSlideOpen = null;
		pageIndicator.pageCount = 0;
		slideView.Clean();
		base.DidClose();
	}

	public override void OnBackButtonPressed() {
		CloseTutorial();
	}

	public override bool NeedRedraw(float animationState) {
		return true;
	}

	public override void UpdateAppearanceProgress(float animationState) {
		// Because oldAlpha is a local set to 0, the parent layout runs on every call with a
		// nonzero animation state.
		float oldAlpha = 0;
		alpha = animationState;
		if (oldAlpha == 0 && alpha != 0)
			Layout(transform.parent.GetComponent<Control>());
	}

	public string CustomPage { get; set; }

	/// <summary>
	/// A matched page is consumed by clearing CustomPage, so the next open starts normally. If the
	/// page is not matched, it stays set for later opens.
	/// </summary>
	private void SetCustomPage() {
		if (string.IsNullOrEmpty(CustomPage))
			return;
		for (int i = 0; i < slideView.slideData.Length; i++) {
			var sd = slideView.slideData[i];
			if (sd.titleStringTag == CustomPage) {
				slideView.CurrentSlide = i;
				CustomPage = null;
				break;
			}
		}
	}
}
