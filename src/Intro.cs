/*
 * Runs an intro panel with three blocks: location, notifications and a bundle for sale. Their
 * titles, descriptions and captions come from localized keys passed through ConvertTag. Start
 * hooks one shared click handler to every button and hooks the price and state events of one store
 * entry; OnDestroy undoes both. The location-error subscription follows enable and disable. Each
 * frame, once the observer has a non-default location, the location block shows a result and the
 * other two blocks become interactable. The bundle block shows its result once any of three unlock
 * items is bought, and a store-change listener checks for this until it first succeeds.
 */
using UnityEngine;
using Evrerel;

public class Intro : Evrerel.Interface.Panel
{
	[SerializeField] protected IntroBlock	locationBlock;
	[SerializeField] protected IntroBlock	notificationsBlock;
	[SerializeField] protected IntroBlock	bundleBlock;

	public Evrerel.Interface.Button	setCurrentLocationButton;
	public Evrerel.Interface.Button	setCustomLocationButton;
	public Evrerel.Interface.Button	allowNotificationsButton;
	public Evrerel.Interface.Button	buyBundleButton;
	public Evrerel.Interface.Button	closeButton;

	public System.Action			OpenPickLocationPanel;

	public Evrerel.Interface.Panel		locationPickPanel;

	[SerializeField] protected Evrerel.Interface.Control _safeZoneControl;

	protected StoreEntry _storeEntry;
	protected bool _shouldShowNotificationsBlock = true;

	/// <summary>
	/// A location of type Default counts as not set, the same as no location at all.
	/// </summary>
	protected bool LocationIsSet {
		get { return (Evrerel.StarWalk.SkyCore.navigator.GetObserver().CurrentLocation != null) && (Evrerel.StarWalk.SkyCore.navigator.GetObserver().CurrentLocation.type != Evrerel.LocationService.Location.Type.Default); }
	}

	public override void Awake ()
	{
		base.Awake ();
		InitializeTexts ();
		// Marks the notifications block done from the start and turns the flag that began true to
		// false.
		DeactivateNotificationsBlock ();
		// Refreshes the notifications result text whenever the registration state changes.
		Singleton<Evrerel.NotificationScript>.Instance.OnRegisterNotificationStateChanded += OnRegisterNotificationStateChanged;
	}

	public virtual void Start () {
		locationBlock.Interactable = true;

		if (setCurrentLocationButton != null) {
			setCurrentLocationButton.OnButtonClick += OnButtonPressed;
		}

		if (setCustomLocationButton != null) {
			setCustomLocationButton.OnButtonClick += OnButtonPressed;
		}

		if (allowNotificationsButton != null) {
			allowNotificationsButton.OnButtonClick += OnButtonPressed;
		}

		if (buyBundleButton != null) {
			buyBundleButton.OnButtonClick += OnButtonPressed;
		}

		if (closeButton != null) {
			closeButton.OnButtonClick += OnButtonPressed;
		}

		// The entry may be null; then nothing is wired to purchase events and the buy button does
		// nothing.
		_storeEntry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.UnlockAndSkypack");
		if (_storeEntry != null) {
			_storeEntry.BasePriceChanged  += UpdatePurchaseButton;
			_storeEntry.StateChanged      += UpdatePurchaseButton;
			_storeEntry.SellPriceChanged  += UpdatePurchaseButton;
			// Sets the caption right away rather than waiting for the first price or state event.
			UpdatePurchaseButton(_storeEntry);
		}
		CheckBundlePurchased();
		// Listens for store changes only while nothing is bought yet; CheckBundlePurchased removes
		// itself on its first success.
		if (!BundlePurchased) {
			StoreProvider.OnSomethingChanged += CheckBundlePurchased;
		}
	}

	protected override void OnEnable () {
		base.OnEnable ();
		// Adds LocationError to the manager's error event when the panel is enabled.
		Singleton<Evrerel.LocationService.LocationManager>.Instance.OnError += LocationError;
	}

	protected override void OnDisable () {
		base.OnDisable ();
		if (Singleton<Evrerel.LocationService.LocationManager>.HasInstance) {
			Singleton<Evrerel.LocationService.LocationManager>.Instance.OnError -= LocationError;
		}
	}

	public override void Update () {
		base.Update ();
		// The location result text is rebuilt on every frame once a location is set.
		UpdateButtons ();
	}

	public override void OnDestroy () {
		if (setCurrentLocationButton != null) {
			setCurrentLocationButton.OnButtonClick -= OnButtonPressed;
		}

		if (setCustomLocationButton != null) {
			setCustomLocationButton.OnButtonClick -= OnButtonPressed;
		}

		if (allowNotificationsButton != null) {
			allowNotificationsButton.OnButtonClick -= OnButtonPressed;
		}

		if (buyBundleButton != null) {
			buyBundleButton.OnButtonClick -= OnButtonPressed;
		}

		if (closeButton != null) {
			closeButton.OnButtonClick -= OnButtonPressed;
		}

		if (_storeEntry != null) {
			_storeEntry.BasePriceChanged  -= UpdatePurchaseButton;
			_storeEntry.StateChanged      -= UpdatePurchaseButton;
			_storeEntry.SellPriceChanged  -= UpdatePurchaseButton;
		}

		// Repeats the unsubscribe in case OnDisable did not run; removing a handler that isn't
		// attached is a no-op for C# events.
		if (Singleton<Evrerel.LocationService.LocationManager>.HasInstance) {
			Singleton<Evrerel.LocationService.LocationManager>.Instance.OnError -= LocationError;
		}

		// Also harmless when CheckBundlePurchased has already unsubscribed itself.
		StoreProvider.OnSomethingChanged -= CheckBundlePurchased;

		base.OnDestroy();
	}

	protected virtual void UpdateButtons() {
		if (LocationIsSet) {
			UpdateLocationBlock();
			UpdateBlockAvailability();
		}
	}

	protected virtual void LocationError(string msg) {
		Evrerel.StarWalk.SkyCore.interfaceScript.AlertManager.ShowAlertOk("LocationError", Localization.Localize("Current_Location"), Localization.Localize("CITY_LIST_ERROR_MSG"), null);
		// Retries with userRequest false, so by LocationManager.RequestLocation's rules the retry
		// only reaches the start path when location access is allowed.
		Evrerel.LocationService.LocationManager.Instance.RequestLocation(false);
	}

	public override void OnBackButtonPressed() {
		// Behaves like the close button once a location is set; without one, back quits the
		// application.
		if (LocationIsSet) {
			OnButtonPressed(closeButton);
		}
		else {
			Application.Quit();
		}
	}

	protected void UpdatePurchaseButton(StoreEntry entry) {
		if (entry == null) {
			return;
		}
		var caption = Evrerel.Interface.StoreUtils.GetButtonCaption(entry);
		bundleBlock.SetButtonCaption(caption, -1);
		// The caption is always updated, but the result text appears only when the entry is
		// neither buyable nor waiting.
		if (entry.ButtonState != StoreActionButtonState.Buy && entry.ButtonState != StoreActionButtonState.Wait) {
			UpdateBundleBlock();
		}
	}

	/// <summary>
	/// One handler serves all five buttons and dispatches by button identity.
	/// </summary>
	protected virtual void OnButtonPressed(Evrerel.Interface.Button button) {
		if (button == setCurrentLocationButton) {
			// userRequest true makes the manager report a user-disabled location even before
			// access was allowed.
			Evrerel.LocationService.LocationManager.Instance.RequestLocation(true);
		} else if (button == setCustomLocationButton) {
			OpenLocationPick();
		} else if (button == allowNotificationsButton) {
			// The first press registers for notifications; later presses open system settings when
			// possible, and each path logs its own analytics event.
			if (!Singleton<Evrerel.NotificationScript>.Instance.IsAskedForRegistration) {
				Evrerel.Metrics.Analytics.LogEvent("Settings", "NotificationsRegister", "Intro", false);
				Singleton<Evrerel.NotificationScript>.Instance.RegisterForNotifications();
			} else if (Singleton<Evrerel.OpenURLManager>.Instance.CanOpenSettings()) {
				Evrerel.Metrics.Analytics.LogEvent("Settings", "NotificationsSettings", "Intro", false);
				Singleton<Evrerel.OpenURLManager>.Instance.OpenSettings();
			}
		} else if (button == buyBundleButton) {
			if (_storeEntry != null) {
				_storeEntry.PerformBasicAction();
			}
		} else if (button == closeButton) {
			Close();
			// Closing also saves the flag that turns the tutorial off.
			Evrerel.StarWalk.States.shouldShowTutorial = false;
			Evrerel.StarWalk.States.Save();
		}
	}

	protected void OpenLocationPick() {
		// The callback is set from outside; with none assigned, the custom-location button does
		// nothing.
		if (OpenPickLocationPanel == null) {
			return;
		}
		OpenPickLocationPanel();
	}

	void UpdateLocationBlock() {
		var resultText = string.Empty;
		var location = Evrerel.StarWalk.SkyCore.navigator.GetObserver().CurrentLocation;
		// Chooses among three texts: a GPS location marked as here, a named place with %%CITY%%
		// filled in, or otherwise latitude and longitude; e.g. an unnamed manual location shows
		// its coordinates.
		if (location.type == Evrerel.LocationService.Location.Type.GPS && Evrerel.StarWalk.States.isHere) {
			resultText = Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_RESULT1"), "intro");
		} else if (!string.IsNullOrEmpty(location.Name)) {
			resultText = Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_RESULT2"), "intro").Replace("%%CITY%%", location.Name);
		} else {
			resultText = Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_RESULT3"), "intro").Replace("%%COORDINATES%%", location.ToStringLatitude(false) + " " + location.ToStringLongitude(false));
		}

		// These two placeholders are filled in whichever of the three texts was chosen.
		resultText = resultText.Replace("%%SETTINGS%%", Localization.Localize("menuOptions"));
		resultText = resultText.Replace("%%LOCATION%%", Localization.Localize("optionsSectionLocation"));

		locationBlock.EnableResult(resultText, false);
	}

	void UpdateNotificationsBlock() {
		// The result key depends on whether registration for notifications has already succeeded.
		var tag = Singleton<Evrerel.NotificationScript>.Instance.IsRegisteredNotifications ?
												ConvertTag("INTRO_%MODE%_NOTIFICATION_RESULT1") :
												ConvertTag("INTRO_%MODE%_NOTIFICATION_RESULT2");
		var resultText = Localization.Localize(tag, "intro");
		resultText = resultText.Replace("%%NOTIFICATIONS%%", Localization.Localize("menuNotifications"));
		notificationsBlock.EnableResult(resultText, true);
	}

	void UpdateBundleBlock() {
		var contentName = Localization.Localize("STORE_NAVIGATION_TITLE");
		var resultText = Localization.Localize(ConvertTag("INTRO_%MODE%_INAPP_RESULT1"), "intro");
		resultText = resultText.Replace("%%ADDITIONAL_CONTENT%%", contentName);

		bundleBlock.EnableResult(resultText, false);
	}

	protected void UpdateBlockAvailability () {
		// Only called once a location is set, so both blocks become interactable and nothing here
		// turns them back off.
		notificationsBlock.Interactable = LocationIsSet;
		bundleBlock.Interactable = LocationIsSet;
	}

	protected virtual void InitializeTexts() {
		locationBlock.SetBlockTitle(Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_TITLE"), "intro"));
		notificationsBlock.SetBlockTitle(Localization.Localize(ConvertTag("INTRO_%MODE%_NOTIFICATION_TITLE"), "intro"));
		bundleBlock.SetBlockTitle(Localization.Localize(ConvertTag("INTRO_%MODE%_INAPP_TITLE"), "intro"));
		locationBlock.SetBlockDescription(Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_DESCRIPTION"), "intro"));
		notificationsBlock.SetBlockDescription(Localization.Localize(ConvertTag("INTRO_%MODE%_NOTIFICATION_DESCRIPTION"), "intro"));
		string tag = "INTRO_%MODE%_INAPP_DESCRIPTION";
		// The IntroMultipage subclass uses the free-content description key instead.
		if (this is IntroMultipage) {
			tag = "INTRO_%MODE%_INAPP_FREE_DESCRIPTION";
		}
		bundleBlock.SetBlockDescription(Localization.Localize(ConvertTag(tag), "intro").Replace("%%ADDITIONAL_CONTENT%%", Localization.Localize("STORE_NAVIGATION_TITLE")));

		locationBlock.SetButtonCaption(Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_BUTTON1"), "intro").ToUpper(), 0);
		locationBlock.SetButtonCaption(Localization.Localize(ConvertTag("INTRO_%MODE%_LOCATION_BUTTON2"), "intro").ToUpper(), 1);
		notificationsBlock.SetButtonCaption(Localization.Localize(ConvertTag("INTRO_%MODE%_NOTIFICATION_BUTTON1"), "intro").ToUpper(), 0);
		notificationsBlock.SetButtonCaption(Localization.Localize(ConvertTag("INTRO_%MODE%_NOTIFICATION_BUTTON1"), "intro").ToUpper(), 1);
		bundleBlock.SetButtonCaption(Localization.Localize(ConvertTag("INTRO_%MODE%_INAPP_BUTTON1"), "intro").ToUpper(), 0);
		bundleBlock.SetButtonCaption(Localization.Localize(ConvertTag("INTRO_%MODE%_INAPP_BUTTON1"), "intro").ToUpper(), 1);
	}

	/// <summary>
	/// Returns the key unchanged. Every localized key in this class passes through here, so one
	/// override can rewrite all of them.
	/// </summary>
	protected virtual string ConvertTag(string baseTag) {
		return baseTag;
	}

	private void DeactivateNotificationsBlock() {
		_shouldShowNotificationsBlock = false;
		notificationsBlock.Done = true;
	}

	protected bool ShouldShowNotificationsBlock {
		get { return _shouldShowNotificationsBlock; }
	}

	void OnRegisterNotificationStateChanged() {
		UpdateNotificationsBlock();
	}

	void CheckBundlePurchased() {
		if (BundlePurchased) {
			StoreProvider.OnSomethingChanged -= CheckBundlePurchased;
			UpdateBundleBlock();
		}
	}

	bool BundlePurchased {
		get {
			// Any of the three unlock products counts as the bundle being bought.
			return StoreProvider.Instance.ItemBought("SWStore.Unlock") ||
			StoreProvider.Instance.ItemBought("SWStore.UnlockAndSkypack") ||
			StoreProvider.Instance.ItemBought("SWStore.UnlockAndSkypackSale");
		}
	}
}
