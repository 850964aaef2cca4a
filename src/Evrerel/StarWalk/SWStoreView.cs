/*
 * Store panel that connects a navigation bar to a store page and routes back actions between them.
 * Each time it is enabled it reloads store preferences. On the first enable it also subscribes to
 * StoreProvider events and sets up the bar's title, back button and restore button. The on-screen
 * back button and the back key both go through CloseCurrent, which returns from an opened item to
 * the list or else closes the panel. After the panel finishes closing, an item left open is reset
 * to the list without animation.
 */
using UnityEngine;
using Evrerel.BillingSystem;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class SWStoreView : Panel
	{
		[SerializeField] private NavigationBar storeBar;
		[SerializeField] private SWStorePage page;

		/// <summary>
		/// Set by Init so the event subscriptions and navigation setup run only on the first
		/// enable, not on every later one.
		/// </summary>
		private bool isStoreInited;
		private StoreEntry itemToOpen;

		public SWStoreView() : base() {}

		private void Init()
		{
			StoreProvider.OnHiddenItemRestored += RestoreHiddenItem;
			InitNavigation();
			isStoreInited = true;
		}

		private void InitNavigation()
		{
			storeBar.ForceInit();
			var title = storeBar.GetChild<SpriteText>("Title");
			title.Text = Localization.Localize("STORE_NAVIGATION_TITLE", "store");
			var backButton = storeBar.GetChild<Button>("BackButton");
			backButton.OnButtonClick = _ => CloseCurrent();

			var restoreButton = storeBar.GetChild<Button>("RestoreButton");
			restoreButton.OnButtonClick = _ => RestorePurchases();
			var restoreButtonNormal = restoreButton.GetChild<SpriteText>("RestoreTextNormal");
			var restoreButtonPressed = restoreButton.GetChild<SpriteText>("RestoreTextPressed");
			restoreButton.SetButtonStates(restoreButtonNormal.transform, restoreButtonPressed.transform);

			restoreButtonNormal.SetExpectedWidthAndHeight(64f, 64f);
			restoreButtonNormal.Text = Localization.Localize("Restore", "store");

			restoreButtonPressed.SetExpectedWidthAndHeight(64f, 64f);
			restoreButtonPressed.Text = Localization.Localize("Restore", "store");

			// Subscribed before the first check so the restore button keeps being re-evaluated
			// until every simple item is bought.
			StoreProvider.OnSomethingChanged += CheckRestoreButton;
			CheckRestoreButton();
		}

		private void CheckRestoreButton()
		{
			if (StoreProvider.Instance.AllSimpleItemsBought)
			{
				var restoreButton = storeBar.GetChild<Button>("RestoreButton");
				if (restoreButton != null)
				{
					restoreButton.SetActive(false);
				}
				// Once all simple items are bought the button stays hidden, so the handler
				// unsubscribes itself and stops re-checking.
				StoreProvider.OnSomethingChanged -= CheckRestoreButton;
			}
		}

		public override void OnDestroy()
		{
			StoreProvider.OnHiddenItemRestored -= RestoreHiddenItem;
			StoreProvider.OnSomethingChanged -= CheckRestoreButton;
			base.OnDestroy();
		}

		private bool IsItemOpened { get { return page.IsItemOpened; } }
		private bool IsContentAnimating { get { return page.IsAnimating; } }

		private void RestorePurchases()
		{
			Audio.PlayClick();
			Billing.Instance.RestoreItems();
		}

		public void OpenItem(string inappID, bool immediately)
		{
			var storeEntry = StoreProvider.Instance.GetStoreEntryByInAppID(inappID);
			// ShowItem takes the inverse of the flag, so immediately = true means the item is
			// shown without animation.
			page.ShowItem(storeEntry, !immediately);
		}

		private void CloseCurrent()
		{
			// Back presses are dropped while the page or the panel is animating, so a new
			// transition never starts over a running one.
			if (IsContentAnimating || IsAnimating)
			{
				return;
			}

			Audio.PlayClick();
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
			Close();
		}

		private void CloseItem()
		{
			page.ShowList();
		}

		private void CloseItemImmediately()
		{
			page.ShowList(false);
		}

		private void RestoreHiddenItem()
		{
		}
            
		public override void Awake()
		{
			base.Awake();
		}

		public override void OnEnableImplEvrerel()
		{
			StoreProvider.Instance.LoadStorePrefs();
			
			if (!isStoreInited)
			{
				Init();
			}
		}

		public override void Update()
		{
			base.Update();					
		}

		public override void OnBackButtonPressed()
		{
			CloseCurrent();
		}

		public override void WillOpen()
		{
			base.WillOpen();
			Layout(parent);
		}

		public override void DidClose()
		{
			// The item is closed without animation so the next opening starts from the list.
			if (IsItemOpened)
			{
				CloseItemImmediately();
			}
			
			base.DidClose();
		}
	}
}
