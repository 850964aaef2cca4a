/*
 * Shows the video screen: a navigation bar with back, restore and title buttons, a header that can
 * show a timer, the item list, and a black fade overlay. The first enable runs Init once, which
 * wires the bar and creates the fade animation. WillOpen subscribes to the manager and provider
 * events and does the first layout, and WillClose removes those subscriptions again. UpdateLayout
 * asks the manager which parts to show. OnLayout keeps the list's borders matched to orientation
 * and to the bar and header heights.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Evrerel.Interface
{
	[UsedImplicitly]
	public class SWKVideosView : Panel
	{
		public static readonly float BaseListXBorder = 4.0f;

		[SerializeField]
		private NavigationBar _bar;

		[SerializeField]
		private SWKVideosHeader _header;

		[SerializeField]
		private SWKVideosList _list;

		[SerializeField]
		private Sprite _fade;

		/// <summary>
		/// Seconds since the header timer was last read. It is reset to 0 every half second, and
		/// the timer is read only while it is 0.
		/// </summary>
		private float _sinceLastTimerUpdate;
		private UnityAnimatedFloat _fadeAlpha;
		private Vector2 _prevSize = Vector2.zero;
		private bool _isInitialized;

		public bool IsPortrait
		{
			get;
			private set;
		}

		#region Unity events

		/// <summary>
		/// Only resuming clears the fade, so the overlay is not left on screen when the app
		/// returns.
		/// </summary>
		private void OnApplicationPause(bool isPaused)
		{
			if (!isPaused)
			{
				// remove fade on resume
				_fadeAlpha.Value = 0.0f;
			}
		}

		/// <summary>
		/// Side borders are recomputed only when the size changes. The list's top border is set on
		/// every call to the bar height, plus the header height while the header is shown.
		/// </summary>
		public override void OnLayout()
		{
			base.OnLayout();

			// size
			var size = this.size;

			// screen changes
			if (_prevSize != size)
			{
				_prevSize = size;

				// Fewer than three items per row counts as portrait. The outer width (design width
				// plus both borders) is kept while the borders change: a design width of 312 with
				// borders of 4 becomes 318 with borders of 1, still 320 in total.
				IsPortrait = _list.ItemsInRow < 3;
				var width = _list.DesignSize.x + _list.BorderMin.x + _list.BorderMax.x;
				_list.BorderMin.x = _list.BorderMax.x = IsPortrait ? 1f : BaseListXBorder;
				_list.DesignSize.x = width - _list.BorderMin.x - _list.BorderMax.x;
			}

			// header
			_header.Layout(_header.parent);

			// header height
			_list.BorderMax.y = (_header.gameObject.activeSelf ? _header.DesignSize.y : 0) + _bar.DesignSize.y;

			// tuning up timer
			if (_header.gameObject.activeSelf && _header.IsTimerEnabled)
			{
				// The counter advances only when OnLayout runs, so the header refresh rate follows
				// layout calls: about twice a second if they come every frame.
				if (_sinceLastTimerUpdate == 0f)
				{
					_header.Time = SWKVideosManager.Instance.TimerValue();
				}
			}

			// incrementing
			_sinceLastTimerUpdate += Time.deltaTime;

			// threshold - 2 ticks per second
			if (_sinceLastTimerUpdate >= 0.5F)
			{
				_sinceLastTimerUpdate = 0;
			}
		}

		public override void OnEnableImplEvrerel()
		{
			base.OnEnableImplEvrerel();

			// Init runs only on the first enable, before the fade is reset.
			if (!_isInitialized)
			{
				Init();
			}

			// remove fade on open
			_fadeAlpha.Value = 0.0f;
		}

		#endregion

		#region Base

		public override void WillOpen()
		{
			// The manager and provider handlers added here are removed in WillClose, so they run
			// only while the view is open or opening. UpdateLayout(true) also reloads the list.
			base.WillOpen();

			// listen manager state changes
			SWKVideosManager.Instance.StateChanged += SWKVideosManager_StateChanged;

			// listen provider state changes
			SWKVideosProvider.Instance.ItemsChanged += SWKVideosProvider_ItemsChanged;

			// the best place to do first layout because of managers
			UpdateLayout(true);
		}

		public override void DidOpen()
		{
			base.DidOpen();
			// The hardware back key is handled only between DidOpen and WillClose.
			HardwareInputManager.BackPressed += BackClicked;
		}

		public override void WillClose()
		{
			HardwareInputManager.BackPressed -= BackClicked;

			SWKVideosProvider.Instance.ItemsChanged -= SWKVideosProvider_ItemsChanged;

			SWKVideosManager.Instance.StateChanged -= SWKVideosManager_StateChanged;

			base.WillClose();
		}

		/// <summary>
		/// Icon assets are released before the forced UnloadUnusedAssets pass. The close is
		/// reported to analytics after the base close.
		/// </summary>
		public override void DidClose()
		{
			// unload icon assets
			_list.UnloadAssets();

			// force another procedure
			Resources.UnloadUnusedAssets();

			base.DidClose();

			// analytics
			SWKVideosManager.Instance.RegisterSWKVideosViewDidClose();
		}

		#endregion

		#region Private

		/// <summary>
		/// Bar children are looked up only after ForceInit has set the bar up.
		/// </summary>
		private void Init()
		{
			// initialize panel first
			_bar.ForceInit();

			// back
			var backButton = _bar.GetChild<Button>("BackButton");
			backButton.OnButtonClick = delegate
			{
				BackClicked();
			};

			// restore
			var restoreButton = _bar.GetChild<Button>("RestoreButton");
			restoreButton.OnButtonClick = delegate
			{
				RestorePurchases();
			};

			var resoreTextNormal = restoreButton.GetChild<SpriteText>("RestoreTextNormal");
			var resoreTextPressed = restoreButton.GetChild<SpriteText>("RestoreTextPressed");
			restoreButton.SetButtonStates(resoreTextNormal.transform, resoreTextPressed.transform);

			resoreTextNormal.SetExpectedWidthAndHeight(64, 64);
			resoreTextNormal.Text = Localization.Localize("Restore", "store");

			resoreTextPressed.SetExpectedWidthAndHeight(64, 64);
			resoreTextPressed.Text = Localization.Localize("Restore", "store");

			// title
			var title = _bar.GetChild<SpriteText>("Title");
			title.Text = Localization.Localize("SWKVideos");

			// handle restore cases
			StoreProvider.OnSomethingChanged += CheckRestoreButton;
			// Checked once now, then again on every store change until the restore button is
			// hidden.
			CheckRestoreButton();

			// initialize animation
			_fadeAlpha = new UnityAnimatedFloat(0.0f, (float a) =>
			{
				// Colors the overlay black with the animated alpha. Its object is on above
				// float.Epsilon and off at or below it, and it is laid out again only when that
				// active state flips.
				_fade.color = new Color(0f, 0f, 0f, a);

				if ((a > float.Epsilon) != _fade.gameObject.activeSelf) // value changes
				{
					// update state
					_fade.gameObject.SetActive((a > float.Epsilon));

					// update layout
					_fade.Layout(_fade.parent);
				}
			}, this);

			_isInitialized = true;
		}

		private void CheckRestoreButton()
		{
			// int.MaxValue from the manager hides the restore button for good. The handler then
			// unsubscribes itself, so it does not run again.
			if (SWKVideosManager.Instance.ShouldUnlockFirstNVideoItems() == int.MaxValue)
			{
				var restore = _bar.GetChild<Button>("RestoreButton");

				if (restore != null)
				{
					restore.SetActive(false);
				}

				StoreProvider.OnSomethingChanged -= CheckRestoreButton;
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Also removes the store handler if CheckRestoreButton never removed it; removing an
			// absent handler does nothing.
			StoreProvider.OnSomethingChanged -= CheckRestoreButton;
		}

		private void RestorePurchases()
		{
			Audio.PlayClick();
			Evrerel.BillingSystem.Billing.Instance.RestoreItems();
		}

		private void UpdateLayout(bool forceListUpdate = false)
		{
			// back button
			var showBack = SWKVideosManager.Instance.ShouldShowBackButton();
			var back = _bar.GetChild<Button>("BackButton");

			// Active states change only when they differ from what the manager asks for.
			if (back.gameObject.activeSelf != showBack)
			{
				back.gameObject.SetActive(showBack);
			}

			// header
			SWKVideosManager.Instance.TuneHeader(_header);

			// list
			var showList = SWKVideosManager.Instance.ShouldShowList();

			if (showList != _list.gameObject.activeSelf)
			{
				_list.gameObject.SetActive(showList);
			}

			if (forceListUpdate)
			{
				_list.ReloadData();
			}

			Layout(parent);
		}

		/// <summary>
		/// First changes the overlay alpha toward 0.5. The caller's callback gets that step's
		/// completion flag first. On completion, a second change targets the current value, which
		/// holds the alpha, and a third takes it to 0. If the first step does not complete, nothing
		/// more is scheduled.
		/// </summary>
		public void FadeOutFadeIn(System.Action<bool> fadeOutCompletion)
		{
			// fade in, fade out
			_fadeAlpha.ChangeValue(0.5f, 0.5f, delegate(bool fadeOutCompleted) {

				// fade out completion
				if (fadeOutCompletion != null)
				{
					fadeOutCompletion(fadeOutCompleted);
				}

				// fade in otherwise
				if (fadeOutCompleted)
				{
					_fadeAlpha.ChangeValue(_fadeAlpha.Value, 4f, delegate(bool completed) {

						// hide it completely
						if (completed)
						{
							_fadeAlpha.ChangeValue(0f, 1f, null);
						}
					});
				}
			});
		}

		#endregion

		#region Events

		private void BackClicked()
		{
			// analytics
			SWKVideosManager.Instance.RegisterBackClick();

			Audio.PlayClick();
			Close();
		}

		protected void SWKVideosManager_StateChanged(SWKVideosManager manager, SWKVideosManager.StateChangedEventArgs args)
		{
			// The manager decides, on each state change, whether the list must also reload.
			UpdateLayout(args.ForceListUpdate);
		}

		protected void SWKVideosProvider_ItemsChanged(SWKVideosProvider provider, System.Collections.Generic.List<SWKVideoItem> items)
		{
			// some items appeared, if list is empty
			if (_list.ItemCount(0) == 0)
			{
				_list.ReloadData();
			}
		}

		#endregion
	}
}
