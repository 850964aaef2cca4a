/*
 * Panel that shows the news feed list and slides a detail view over it when an item is picked. A
 * single shift value from 0 to 1 drives both layers. It moves the list and its bar out to the
 * sides while bringing in the detail view and its bar, and an animated float advances it on each
 * layout pass. The view subscribes to the news feed provider on Awake and unsubscribes on destroy.
 * It marks items as seen when they load and shows the mark-read button only while new items exist.
 * An item can also be opened by short ID through ItemIdToOpen. If that item is missing, the
 * provider is asked to load it, and the open is retried when the single-item request completes or
 * when a closing slide ends.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Service.NewsFeed;
using System.Linq;

namespace Evrerel.Interface.NewsFeed {
	public class NewsFeedView : Panel {
		[SerializeField]
		protected NavigationBar bar;
		[SerializeField]
		protected NewsFeedList list;
		[SerializeField]
		protected NavigationBar detailBar;
		[SerializeField]
		protected Control detailBarBackground;
		[SerializeField]
		protected NewsFeedDetailView detail;

		SpriteText title;
		SpriteText detailTitle;

		protected AnimatedFloat shiftAnimation;

		Button _markReadButton;
		string _itemIdToOpen;
		protected string LastOpenedId;


		public NewsFeedView() : base() {}

		public override void Awake() {
			base.Awake();
			InitProvider();
			InitNavigationBar();
			InitDetail();
			// The finish callback hides whichever layer ended up off screen.
			this.shiftAnimation = new AnimatedFloat {
				OnFinish = this.OnShiftAnimationFinished
			};
		}

		public override void OnDestroy() {
			if (NewsFeedProvider.HasInstance) {
				// Checked with HasInstance so that destroying the view never goes through Instance
				// when no provider exists.
				NewsFeedProvider.Instance.OnItemsLoaded -= this.OnUpdateItems;
				NewsFeedProvider.Instance.OnNewItemsCountChanged -= this.OnUpdateNewItems;
				NewsFeedProvider.Instance.OnSingleItemRequestComplete -= this.OnUpdateSingleItem;
			}
			base.OnDestroy();
		}

		void InitProvider() {
			list.OnSelectItem = this.OnSelectItem;
			NewsFeedProvider.Instance.OnItemsLoaded += this.OnUpdateItems;
			NewsFeedProvider.Instance.OnNewItemsCountChanged += this.OnUpdateNewItems;
			NewsFeedProvider.Instance.OnSingleItemRequestComplete += OnUpdateSingleItem;
			// Opening the view counts every current item as seen.
			NewsFeedProvider.Instance.MarkAllAsSeen();
		}

		void InitNavigationBar() {
			// Forces the bar to initialize so its named children can be looked up right away.
			bar.ForceInit();
			this.title = bar.GetChild<SpriteText>("Title");
			this.title.Text = Localization.Localize("NewsFeed", "newsfeed");
			var backButton = bar.GetChild<Button>("BackButton");
			backButton.OnButtonClick = delegate {
				this.CloseCurrent();
			};
			this._markReadButton = bar.GetChild<Button>("MarkReadButton");
			this._markReadButton.OnButtonClick = delegate {
				Metrics.Analytics.LogEvent("NewsFeed", "MarkAllAsRead");
				NewsFeedProvider.Instance.MarkAllAsRead();
			};
			bar.transform.ColorizeRecursively(Styles.Instance.ColorByKey);
		}

		void InitDetail() {
			detailBar.ForceInit();
			this.detailTitle = detailBar.GetChild<SpriteText>("Title");
			this.detailTitle.Text = Localization.Localize("NewsFeed", "newsfeed");
			var backButton = detailBar.GetChild<Button>("BackButton");
			backButton.OnButtonClick = delegate {
				this.CloseCurrent();
			};
			detail.SetActive(false);
			detailBar.SetActive(false);
			detailBar.transform.ColorizeRecursively(Styles.Instance.ColorByKey);
		}

		protected virtual void OnSelectItem(NewsFeedItem item) {
			// Selections are ignored while a slide is running, so a second tap cannot restart the
			// slide midway.
			if (this.shiftAnimation.Processing) {
				return;
			}
			Metrics.Analytics.LogEvent("NewsFeed", "OpenNews", item.ID);
			Audio.PlayClick();
			this.detail.SetActive(true);
			this.detailBar.SetActive(true);
			// Starts with the list fully shown, then animates shift to 1 over the opening time.
			this.Shift = 0f;
			this.shiftAnimation.StartAnimation(1f, this.Shift, Curve.Linear, this._openingTime);
			detail.SetNews(NewsFeedProvider.Instance, item);
			// Remembered so that a later ItemIdToOpen with the same ID leaves the open item in
			// place.
			this.LastOpenedId = item.ShortID;
		}

		void OnUpdateItems() {
			NewsFeedProvider.Instance.MarkAllAsSeen();
		}

		void OnUpdateNewItems(int newItemsCount) {
			this._markReadButton.SetActive(newItemsCount > 0);
		}

		void OnUpdateSingleItem() {
			// Retries the pending open now that the requested item may be in Items. The ID is
			// cleared either way, so a missing item triggers only one load.
			OpenCustomItem();
			_itemIdToOpen = null;
		}

		protected void CloseCurrent() {
			Audio.PlayClick();
			// Back first closes an open item and closes the panel only when the list is showing.
			if (IsItemOpened) {
				this.CloseItem();
			} else {
				Close();
			}
		}

		protected virtual void CloseItem(bool immediately = false) {
			this.list.SetActive(true);
			this.bar.SetActive(true);
			// Reactivates the list and bar at their fully shifted-out borders (shift 1), so the
			// slide brings them in from there.
			var width = size.x;
			this.list.BorderMin.x = this.bar.BorderMin.x = -width;
			this.list.BorderMax.x = this.bar.BorderMax.x = width;
			if (immediately) {
				// An immediate close jumps straight to shift 0 and starts a zero-length animation.
				this.Shift = 0f;
			}
			this.shiftAnimation.StartAnimation(0f, this.Shift, Curve.Linear, immediately ? 0f : this._openingTime);
		}

		protected virtual float Shift {
			get {
				var width = size.x;
				if (width == 0f) {
					return 0f;
				}
				// Reads shift back from the list's left border. For example, width 400 and
				// BorderMin.x -400 give 1, with the item fully open. A zero width returns 0
				// instead of dividing.
				return -list.BorderMin.x / width;
			}
			set {
				var width = size.x;
				// At value v, the list and its bar are pushed out by v*width on both borders, and
				// the detail view and its bar sit (1-v)*width away. For example, width 400 and v
				// 0.25 give a list offset of 100 and a detail offset of 300.
				var shift = width * value;
				list.BorderMin.x = bar.BorderMin.x = -shift;
				list.BorderMax.x = bar.BorderMax.x = shift;

				float detailShift = width * (1f - value);
				this.detail.BorderMin.x = this.detailBar.BorderMin.x = detailShift;
				this.detail.BorderMax.x = this.detailBar.BorderMax.x = -detailShift;
			}
		}

		protected bool IsItemOpened {
			// Any nonzero shift, including a slide in progress, counts as an item being open.
			get { return this.Shift != 0f; }
		}

		protected virtual void OnShiftAnimationFinished() {
			// At the open end the list is covered, so it is hidden. At the closed end the detail
			// view is hidden and any pending ID is opened, which lets ItemIdToOpen switch items by
			// closing first.
			if (this.IsItemOpened) {
				list.SetActive(false);
				bar.SetActive(false);
			} else {
				this.detail.SetActive(false);
				this.detailBar.SetActive(false);
				OpenCustomItem();
			}
		}

		public string ItemIdToOpen {
			get { return this._itemIdToOpen; }
			set {
				this._itemIdToOpen = value;
				// While the panel is closed, the ID is only stored, and DidOpen opens it later.
				// While open, a different ID first closes the shown item, and the finish callback
				// then opens the new one. The same ID is simply dropped.
				if (IsOpened) {
					if (!IsItemOpened) {
						OpenCustomItem();
					} else if (LastOpenedId != ItemIdToOpen) {
						CloseItem();
					} else {
						this._itemIdToOpen = null;
					}
				}
			}
		}

		protected virtual void OpenCustomItem() {
			if (String.IsNullOrEmpty(ItemIdToOpen)) {
				return;
			}
			// Matches on ShortID, the same key that is stored in LastOpenedId.
			var item = NewsFeedProvider.Instance.Items.FirstOrDefault(x => x.ShortID == ItemIdToOpen);
			if (item == null) {
				Debug.LogError(String.Format("NewsFeedView: Item not found [{0}]", ItemIdToOpen));
				// Asks the provider to load the missing item. The ID stays pending until
				// OnUpdateSingleItem handles the result.
				NewsFeedProvider.Instance.Load(ItemIdToOpen);
				return;
			}

			this.OnSelectItem(item);

			this._itemIdToOpen = null;
		}

		public override void WillOpen() {
			base.WillOpen();
			// Scrolls the list back to the first item each time the panel opens.
			list.ScrollToItem(0, 0);
			_markReadButton.SetActive(NewsFeedProvider.Instance.NewItemCount > 0);
			Layout(parent);
		}

		public override void DidClose() {
			if (IsItemOpened) {
				// Snaps back to the list without a slide, so the next open starts at the list.
				CloseItem(true);
			}
			base.DidClose();

			list.FreeResources();
			detail.FreeResources();
			// Releases list and detail resources on close and lets Unity unload assets that are no
			// longer referenced.
			Resources.UnloadUnusedAssets();
		}

		public override void OnLayout() {
			base.OnLayout();
			if (this.shiftAnimation.Processing) {
				// The slide advances by the frame time here in OnLayout, so Shift changes only
				// during layout passes.
				this.Shift = this.shiftAnimation.Update(Time.deltaTime);
			}
			Vector2 currentSize = this.size;
			var isLandscape = currentSize.x > currentSize.y;
			// The detail bar background shows only in landscape, where width exceeds height.
			detailBarBackground.SetActive(isLandscape);
		}

		public override void OnBackButtonPressed () {
			CloseCurrent();
		}

		public override void DidOpen() {
			base.DidOpen();

			// Opens an ID that was set while the panel was closed.
			OpenCustomItem();
		}
	}
}
