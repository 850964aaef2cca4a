/*
 * Runs the store screen as two pages that slide horizontally. The main page holds the item list
 * under the store bar; it is tabbed when the store has more than one tab and a single page
 * otherwise. The description page has its own bar. Init builds and wires these once, on the first
 * enable or on the first OpenItem call. OpenItem loads a description and animates Shift from 0 to
 * 1, and CloseItem animates it back. OnAnimationFinished then deactivates whichever page ended off
 * screen. Shift is held only in the main page's left border, which IsItemOpened reads back.
 */
using JetBrains.Annotations;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.BillingSystem;
using Evrerel.Metrics;

namespace Evrerel.Interface
{
	[UsedImplicitly]
	public class StoreView : Panel
	{
		/// <summary>
		/// Raised in the constructor and lowered in the finalizer. It therefore counts instances
		/// not yet garbage-collected, not instances not yet destroyed.
		/// </summary>
		public static int instanceCounter = 0;

		[SerializeField]
		private Control _safeZoneControl;

		[SerializeField]
		private Control _storeBar;

		[SerializeField]
		private Control _storeBarSafeZoneControl;

		private Control _descriptionBar;
		private SpriteText _descriptionTitle;

		/// <summary>
		/// Created in Awake; its finish hook hides the page that slid out.
		/// </summary>
		private AnimatedFloat _shiftAnimation;
		private Control _mainView;
		private Control _secondaryView;

		StoreTabbedView storeSubView;
		StorePage storePage;

		private Button _restoreButton;
		/// <summary>
		/// Guards Init, which OnEnableImplEvrerel and OpenItem both call first.
		/// </summary>
		private bool _storeInited = false;

		public StoreView()
		{
			//!!! for fix unity bug
			instanceCounter++;
		}

		public override void Awake()
		{
			base.Awake();
			_shiftAnimation = new AnimatedFloat();
			_shiftAnimation.OnFinish = OnAnimationFinished;
		}

		public override void WillOpen()
		{
			base.WillOpen();
			// Lays the view out against its parent Control each time it is about to open.
			Layout(gameObject.transform.parent.GetComponent<Control>());
		}

		private void OnRestoreHidden()
		{
			if (storePage != null)
			{
				storePage.ExternalReloadData();
			}
		}

		private void Init()
		{
			StoreProvider.OnHiddenItemRestored += OnRestoreHidden;

			// A store bar not set in the inspector is looked up by child name.
			if (_storeBar == null)
			{
				_storeBar = GetChild<NavigationBar>("StoreBar");
			}

			((NavigationBar)_storeBar).ForceInit();

			GameObject storeDescriptionView;

			// With several tabs, the same StorePage object is added for every tab, and tab changes
			// only set its tab index. The tabbed view becomes the main page.
			if (StoreProvider.Instance.GetTabCount() > 1)
			{
				storeDescriptionView = GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StoreDescriptionView")) as GameObject;
				storePage = (GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StorePage")) as GameObject).GetComponent<StorePage>();
				var obj = GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StoreTabbedView")) as GameObject;
				obj.transform.parent = _safeZoneControl != null ? _safeZoneControl.transform : transform;
				storeSubView = obj.GetComponent<StoreTabbedView>();
				storeSubView.TabSelectionChanged += TabSelected;

				for (var i = 0; i < StoreProvider.Instance.GetTabCount(); ++i)
				{
					storeSubView.AddTab(StoreProvider.Instance.GetTabTitle(i), storePage.gameObject);
				}
				_mainView = storeSubView;
			}
			else
			{
				storeDescriptionView = GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StoreDescriptionViewSimple")) as GameObject;
				storePage = (GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StorePageSimple")) as GameObject).GetComponent<StorePage>();
				// The simple page sits directly under the store bar, so its top border equals the
				// bar height.
				storePage.gameObject.transform.parent = _safeZoneControl != null ? _safeZoneControl.transform : transform;
				storePage.BorderMax.y = _storeBar.DesignSize.y;
				_mainView = storePage;
			}

			_secondaryView = storeDescriptionView.GetComponent<Control>().GetChild<Control>("DescriptionView");
			_descriptionBar = storeDescriptionView.GetComponent<Control>().GetChild<NavigationBar>("DescriptionBar");
			var safeZone = _descriptionBar.GetChild<Control>("SafeZone");
			// If the description bar has its own SafeZone child, the description view goes under
			// this panel, and the bar's title and back button move into that SafeZone. Otherwise
			// the view goes into the panel's safe zone when one is set.
			storeDescriptionView.transform.parent = _safeZoneControl != null && safeZone == null ? _safeZoneControl.transform : transform;
			((NavigationBar)_descriptionBar).ForceInit();
			_descriptionTitle = _descriptionBar.GetChild<SpriteText>("Title");

			var descriptionBackButton = _descriptionBar.GetChild<Button>("BackButton");
			descriptionBackButton.OnButtonClick = delegate
			{
				CloseItem();
			};

			if (safeZone != null)
			{
				_descriptionTitle.transform.parent = safeZone.transform;
				descriptionBackButton.transform.parent = safeZone.transform;
			}

			StoreDescriptionViewSimple descriptionView = _secondaryView.GetComponent<StoreDescriptionViewSimple>();
			// Only the simple description view gets a share button. It shares the entry that view
			// shows at click time.
			if (descriptionView != null)
			{
				descriptionView.shareButton = _descriptionBar.GetChild<Button>("ShareButton");
				descriptionView.shareButton.OnButtonClick = delegate
				{
					StoreProvider.Instance.ShareFromStore(descriptionView.CurrentStoreEntryID);
				};
			}

			var backButton = _storeBar.GetChild<Button>("BackButton");
			backButton.OnButtonClick = delegate
			{
				CloseStore();
			};

			_restoreButton = _storeBar.GetChild<Button>("RestoreButton");
			_restoreButton.OnButtonClick = delegate
			{
				RestorePurchases();
			};

			var resoreTextNormal = _restoreButton.GetChild<SpriteText>("RestoreTextNormal");
			var resoreTextPressed = _restoreButton.GetChild<SpriteText>("RestoreTextPressed");
			_restoreButton.SetButtonStates(resoreTextNormal.transform, resoreTextPressed.transform);
			resoreTextNormal.SetExpectedWidthAndHeight(64, 64);
			resoreTextNormal.Text = Localization.Localize("Restore", "store");
			resoreTextPressed.SetExpectedWidthAndHeight(64, 64);
			resoreTextPressed.Text = Localization.Localize("Restore", "store");

			var title = _storeBar.GetChild<SpriteText>("Title");
			title.Text = Localization.Localize("STORE_NAVIGATION_TITLE", "store");

			// With a bar safe zone set, the back button, restore button and title are moved into
			// it.
			if (_storeBarSafeZoneControl != null)
			{
				backButton.transform.parent = _storeBarSafeZoneControl.transform;
				_restoreButton.transform.parent = _storeBarSafeZoneControl.transform;
				title.transform.parent = _storeBarSafeZoneControl.transform;
			}

			StoreProvider.OnSomethingChanged += CheckRestoreButton;
			CheckRestoreButton();

			// The description page starts hidden; OpenItem activates it.
			_descriptionBar.SetActive(false);
			_secondaryView.SetActive(false);

			_storeInited = true;
		}

		private void CheckRestoreButton()
		{
			// Once every simple item is bought, the restore button is hidden and this handler
			// unsubscribes itself.
			if (StoreProvider.Instance.AllSimpleItemsBought)
			{
				if (_restoreButton != null)
				{
					_restoreButton.SetActive(false);
				}

				StoreProvider.OnSomethingChanged -= CheckRestoreButton;
			}
		}

		private void RestoreHiddenItem()
		{
			if (storePage != null)
			{
				storePage.ExternalReloadData();
			}
		}

		public override void OnEnableImplEvrerel()
		{
			// Store prefs load on every enable, before the one-time Init, and the page reloads
			// each time.
			StoreProvider.Instance.LoadStorePrefs();

			if (!_storeInited)
			{
				Init();
			}

			if (storePage != null)
			{
				storePage.ExternalReloadData();
			}
		}

		public override void Update()
		{
			base.Update();

			// Each stepped value is written to Shift while the animation runs.
			if (_shiftAnimation.Processing)
			{
				Shift = _shiftAnimation.Update(Time.deltaTime);
			}
		}

		private void TabSelected(int tabIndex)
		{
			// The tab index is forwarded only in the multi-tab layout, where one page serves all
			// tabs.
			if (StoreProvider.Instance.GetTabCount() > 1)
			{
				(storePage as StorePageWithBanner).TabIndex = tabIndex;
			}
		}

		public float Shift
		{
			// Recovers progress from the main page's left border: a border of -100 on a width of
			// 400 gives 0.25.
			get
			{
				return -_mainView.BorderMin.x / Width;
			}
			private set
			{
				// Progress 0 shows the main page and 1 the description page. Example with Width
				// 400 and value 0.25: the main page and store bar get borders -100/100, a quarter
				// width to the left. The description page and its bar get 300/-300, three quarters
				// of a width off to the right.
				var shift = Width * value;

			    float x;

				_mainView.BorderMin.x = _storeBar.BorderMin.x = x = -shift;
				_mainView.BorderMax.x = _storeBar.BorderMax.x = x = shift;

				var increment = Width * (1.0f - value);

				_secondaryView.BorderMin.x = _descriptionBar.BorderMin.x = x = increment;
				_secondaryView.BorderMax.x = _descriptionBar.BorderMax.x = x = -increment;
			}
		}

		public float Width
		{
			get
			{
				// Screen width in layout units: pixels divided by PixelScale.
				return Screen.width / PixelScale;
			}
		}

		private bool IsItemOpened
		{
			get
			{
				// True during both slides as well as when the item is fully open, since only
				// exactly 0 counts as closed.
				return Shift != 0.0f;
			}
		}

		public void OpenItem(string inappID, bool immediately)
		{
			OpenItem(inappID, null, immediately);
		}

		public void OpenItem(int storeItemIndex, bool immediately)
		{
			OpenItem(storeItemIndex, null, immediately);
		}

		public void OpenItem(string inappID, string secondaryInappID, bool immediately)
		{
			// An index of -1 for the secondary ID is turned into null, so a single entry is
			// loaded.
			var index = StoreProvider.Instance.GetEntryIndexByInAppID(inappID);
			var secondaryIndex = StoreProvider.Instance.GetEntryIndexByInAppID(secondaryInappID);
			Debug.Log("OpenItem " + inappID + " index = " + index + (!string.IsNullOrEmpty(secondaryInappID) ? " Secondary " + secondaryInappID + " index = " + secondaryIndex : ""));
			OpenItem(index, secondaryIndex == -1 ? null : (int?)secondaryIndex, immediately);
		}

		public void OpenItem(int storeItemIndex, int? secondaryStoreItemIndex, bool immediately)
		{
			// This can run before the view was ever enabled, so Init is done here as well.
			if (!_storeInited)
			{
				Init();
			}

			var storeEntry = StoreProvider.Instance.GetStoreEntryByIndex(storeItemIndex);
			var secondaryStoreEntry = secondaryStoreItemIndex.HasValue ? StoreProvider.Instance.GetStoreEntryByIndex(secondaryStoreItemIndex.Value) : null;
			// Logs the entry ID, joined with "+" and the secondary ID when there is one.
			Analytics.LogEvent("Description", "Open", storeEntry.inappID + (secondaryStoreEntry != null ? "+" + secondaryStoreEntry.inappID : string.Empty), false);

			if (storeSubView != null)
			{
				storeSubView.SelectTab(storeEntry.tabIndex);
			}

			// Tests the type of the DescriptionView Control itself. The simple view shows the
			// entry's title; any other view shows a generic localized title.
			if (_secondaryView is StoreDescriptionViewSimple)
			{
				_descriptionTitle.Text = storeEntry.title;
			}
			else
			{
				_descriptionTitle.Text = Localization.Localize("STORE_DESCRIPTION", "store");
			}

			// Two entries load the paired description; one entry loads the single description.
			if (secondaryStoreEntry != null)
			{
				_secondaryView.GetComponent<StoreDescriptionViewBase>().LoadData(storeEntry, secondaryStoreEntry);
			}
			else
			{
				_secondaryView.GetComponent<StoreDescriptionViewBase>().LoadData(storeEntry);
			}

			OpenItem(immediately);
        }

		private void OpenItem(bool immediately)
		{
			_descriptionBar.SetActive(true);
			_secondaryView.SetActive(true);

			// An immediate open jumps to 1 and runs the finish step at once, which hides the main
			// page. Otherwise the page slides from 0 to 1 over 0.25.
			if (immediately)
			{
				Shift = 1.0f;
				OnAnimationFinished();
			}
			else
			{
				Shift = 0.0f;
				_shiftAnimation.StartAnimation(1.0f, Shift, Curve.Linear, 0.25f);
			}
		}

		private void CloseItem()
		{
			Audio.PlayClick();
			// The main page and bar are reactivated before sliding back from the current Shift, so
			// they are visible during the slide.
			_mainView.SetActive(true);
			_storeBar.SetActive(true);
			_shiftAnimation.StartAnimation(0.0f, Shift, Curve.Linear, 0.25f);
		}

		private void CloseItemImmediately()
		{
			Shift = 0.0f;
			_mainView.SetActive(true);
			_storeBar.SetActive(true);//!!! because Shift == 0
			_descriptionBar.SetActive(false);
			_secondaryView.SetActive(false);
		}

		private void OnAnimationFinished()
		{
			// A finished slide that leaves IsItemOpened true ended at 1, so the main page and bar
			// are hidden. One that ended at 0 hides the description page and its bar.
			if (IsItemOpened)
			{
				_mainView.SetActive(false);
				_storeBar.SetActive(false);
			}
			else
			{
				_secondaryView.SetActive(false);
				_descriptionBar.SetActive(false);
			}
		}

		public override void OnBackButtonPressed()
		{
			// Back first closes an open or opening description; it closes the store only from the
			// main page.
			if (IsItemOpened)
			{
				CloseItem();
			}
			else
			{
				CloseStore();
			}
		}

		private void CloseStore()
		{
			Audio.PlayClick();
			Close();
		}

		public override void DidClose()
		{
			// Resets to the main page on close, so the next open starts there.
			if (IsItemOpened)
			{
				CloseItemImmediately();
			}

			base.DidClose();
		}

		private void RestorePurchases()
		{
			Audio.PlayClick();
			Evrerel.BillingSystem.Billing.Instance.RestoreItems();
		}

        ~StoreView()
        {
            //!!! for fix unity bug
            instanceCounter--;
        }

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Removes both static store handlers, so the destroyed view gets no further callbacks.
			StoreProvider.OnSomethingChanged -= CheckRestoreButton;
			StoreProvider.OnHiddenItemRestored -= OnRestoreHidden;
		}
	}
}
