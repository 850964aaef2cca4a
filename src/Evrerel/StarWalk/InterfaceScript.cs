using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.Service;
using Evrerel.Share;

namespace Evrerel.StarWalk
{
	public static partial class SkyCore
	{
		/// <summary>
		/// The scene's UI root, set as it wakes.
		/// </summary>
		public static InterfaceScript interfaceScript;
	}

	/// <summary>
	/// The UI root on the scene's "Interface" object. It lays out and feeds input to every screen
	/// below it, keeps the PanelManager with each Panel under its prefab path, restyles the screens
	/// when the style mode (night mode) changes, and is the menu's controller: menu items read and
	/// set States through it and send it their actions.
	/// </summary>
	public partial class InterfaceScript : BaseInterfaceScript, IMenuController
	{
		public AlertManager AlertManager;
		public AdsScript ads;
		public NagProvider nagProvider;

		public override void Awake()
		{
			base.Awake();
			SkyCore.interfaceScript = this;
			Audio.IsSoundsOn = () => States.isSounds;
			Audio.IsMusicOn = () => States.isMusic;
			panelManager.OnPanelLoaded += OnPanelLoaded;
			panelManager.RegisterPanel<NewMenuView>("Menu/NewMenuView");
			panelManager.RegisterPanel<AdsPanel>("AdsPanel");
			RegisterTimePickerPanels();
			RegisterNewsFeedPanels();
			RegisterLocationPanels();
			RegisterStorePanels();
			RegisterGreetingPanels();
			RegisterPhotoPanels();
			RegisterInfoPanels();
			RegisterSearchPanels();
			this.GetChild<Button>("MenuButton").OnButtonClick = who => panelManager.Open<NewMenuView>();
			HardwareInputManager.BackPressed += OnBackPressed;
			FAQProvider.PrepareFAQ("faq.json");
			Styles.Instance.OnModeChanged += OnStyleModeChanged;
		}

		void Start()
		{
			States.Load();
			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			ads.CreateAds(() => true, OpenAdsPanel);
			RunApplication.Step();
			OpenGreetingScreen();
			RequestLocation();
			ListenToLinks();
		}

		/// <summary>
		/// An ad unit that asks for the panel is offered on it instead of being shown at once.
		/// </summary>
		void OpenAdsPanel(InterstitialsController controller, string adId, string adUnit)
		{
			var panel = panelManager.GetPanel<AdsPanel>();
			panel.interstitialsController = controller;
			panel.adId = adId;
			panel.adUnit = adUnit;
			panel.Open();
		}

		void OnDestroy()
		{
			HardwareInputManager.BackPressed -= OnBackPressed;
			Styles.Instance.OnModeChanged -= OnStyleModeChanged;
		}

		void OnPanelLoaded(Panel panel)
		{
			if (panel is NewMenuView)
				((NewMenuView)panel).Init(this, MenuBuilder.Instance);
		}

		// The panels of the other parts of the program, each under its prefab path, and the menu
		// actions they answer (InterfaceScript.TimePicker.cs, .NewsFeed.cs, .Location.cs, .Store.cs).
		partial void RegisterTimePickerPanels();
		partial void OpenTimePicker();
		partial void RegisterNewsFeedPanels();
		partial void OpenNewsFeed();
		partial void RegisterLocationPanels();
		partial void RegisterStorePanels();

		/// <summary>
		/// An open alert takes the back key first.
		/// </summary>
		void OnBackPressed()
		{
			if (!AlertManager.OnBackButtonPressed())
				panelManager.OnBackButtonPressed();
		}

		/// <summary>
		/// A button from Prefabs/Interface/Buttons, anchored in the parent.
		/// </summary>
		public static Button CreateButton(string name, Control.anchor anchorX, Control.anchor anchorY, Transform parent, Button.OnClickDelegate onClick)
		{
			var button = Utils.CreateComponent<Button>("Prefabs/Interface/Buttons/" + name);
			button.name = name;
			button.transform.SetParent(parent);
			button.Anchor = new[] { anchorX, anchorY };
			button.OnButtonClick = onClick;
			return button;
		}

		/// <summary>
		/// The system's share sheet with the text (and a picture file, if given).
		/// </summary>
		public void Share(string text, string imagePath)
		{
			var subject = Localization.Localize("EmailSubject", "share").Replace("%APP_NAME%", Application.productName);
			Sharing.Instance.ShareActivity(text, subject, ShareProvider.GetSharingMessageLink(), ShareProvider.GetSharingMessageTag(), imagePath, imagePath == null ? "text/plain" : "image/jpeg");
		}

		public void SelectMission(string id)
		{
			SkyCore.selection.SelectedObject = SkyCore.objects.missionObjects.Find(mission => mission.id.ToString() == id);
		}

		/// <summary>
		/// Every screen below the root takes the colours and font sizes of the new mode.
		/// </summary>
		void OnStyleModeChanged()
		{
			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		}

		public void CloseAllPanelsAndPerformAction(Action action)
		{
			panelManager.CloseAll();
			StartCoroutine(PerformWhenClosed(action));
		}

		IEnumerator PerformWhenClosed(Action action)
		{
			while (panelManager.IsAnyOpened || panelManager.IsAnyAnimating)
				yield return null;
			action();
		}

		#region IMenuController

		public float DefaultItemHeight { get { return 44; } }

		public float DefaultSectionHeaderHeight { get { return 0; } }

		public bool UseDefaultRootTitleBar { get { return true; } }

		/// <summary>
		/// A switch of a visual effect is greyed out while something (night mode, the device's
		/// quality) blocks the effect.
		/// </summary>
		public bool IsItemEnabled(string name)
		{
			var state = Blockable(name);
			return state == null || !state.IsBlocked;
		}

		public bool? ItemHasSeparator(string name)
		{
			return null;
		}

		public void PlayClick()
		{
			Audio.PlayClick();
		}

		public void PerformAction(string name, string parameter)
		{
			var menu = panelManager.GetPanel<NewMenuView>();
			switch (name)
			{
				case "OpenItem":
					menu.OpenItem(parameter);
					break;
				case "OpenLanguage":
					menu.OpenItem("LANGUAGE");
					break;
				case "SetLanguage":
					Localization.activeLanguage = parameter;
					menu.ResetContent();
					break;
				case "ScrollToRow":
					menu.ScrollToRow(int.Parse(parameter, CultureInfo.InvariantCulture));
					break;
				case "OpenUrl":
					Application.OpenURL(parameter);
					break;
				case "OpenAstrophoto":
					OpenAstrophoto();
					break;
				case "OpenMarket":
					Market.OpenMarket(parameter, true, AppIdentifier.ApplicationIdentifier, "menu");
					break;
				case "RateWithValue":
					AlertManager.RateResultWithValue(int.Parse(parameter, CultureInfo.InvariantCulture));
					break;
				case "OpenTimePicker":
					OpenTimePicker();
					break;
				case "OpenNewsFeed":
					OpenNewsFeed();
					break;
				case "OpenSWKVideos":
					OpenSWKVideos();
					break;
				case "SliderEnded":
				case "RangeSliderEnded":
					States.Save();
					break;
				default:
					PerformOtherAction(name, parameter);
					break;
			}
		}

		partial void PerformOtherAction(string name, string parameter);

		public bool PerformResultAction(string name, string parameter)
		{
			PerformAction(name, parameter);
			return true;
		}

		static BlockableState Blockable(string name)
		{
			switch (name)
			{
				case "Atmosphere": return States.Atmosphere;
				case "Water": return States.Water;
				case "Horizon": return States.Horizon;
				case "ConstellationBlink": return States.ConstellationBlink;
				case "Meteors": return States.Meteors;
				default: return null;
			}
		}

		public bool GetBoolean(string name)
		{
			switch (name)
			{
				case "NightMode": return States.IsNightMode;
				case "ConstellationLine": return States.isConstellationLinesVisible;
				case "ConstellationImage": return States.isConstellationImageVisible;
				case "Captions": return States.isCaptions;
				case "Sounds": return States.isSounds;
				case "Music": return States.isMusic;
				case "Imperial": return States.isImperial;
				default: return Blockable(name).IsUserOn;
			}
		}

		/// <summary>
		/// Sets the State the switch is named after and saves the States at once.
		/// </summary>
		public void SetBoolean(string name, bool value)
		{
			switch (name)
			{
				case "NightMode": States.IsNightMode = value; break;
				case "ConstellationLine": States.isConstellationLinesVisible = value; break;
				case "ConstellationImage": States.isConstellationImageVisible = value; break;
				case "Captions": States.isCaptions = value; break;
				case "Sounds": States.isSounds = value; break;
				case "Music": States.isMusic = value; break;
				case "Imperial": States.isImperial = value; break;
				default: Blockable(name).IsUserOn = value; break;
			}
			States.Save();
		}

		public string GetString(string name)
		{
			switch (name)
			{
				case "Language": return Localization.Localize("LANGUAGE_" + Localization.activeLanguage);
				case "Location": return SkyCore.navigator.GetObserver().CurrentLocation.Name;
				default: return null;
			}
		}

		public void SetString(string name, string value)
		{
		}

		public float GetFloat(string name)
		{
			return name == "Magnitude" ? States.magnitude : 0;
		}

		public void SetFloat(string name, float value)
		{
			if (name == "Magnitude")
				States.magnitude = value;
		}

		public FloatRange GetFloatRange(string name)
		{
			return new FloatRange(0, 1);
		}

		public void SetFloatRange(string name, FloatRange value)
		{
		}

		#endregion
	}
}
