/*
 * Adds a Sky Tonight panel to the news feed, opened by a button above the list and closed by its
 * bar's back button or the back key. Opening asks for new events only when the observer's location
 * has changed or the last request is over ten minutes old. WillOpen pushes the list down to make
 * room for the button. A separate details clipping panel shows while a news item is selected and
 * hides after the shift animation ends with no item open.
 */
using Evrerel.LocationService;
using Evrerel.Service;
using Evrerel.Service.NewsFeed;
using Evrerel.StarWalk;
using UnityEngine;

namespace Evrerel.Interface.NewsFeed
{
	public class NewsFeedViewSW : NewsFeedView
	{
		/// <summary>
		/// Ten minutes in seconds (600), compared against Time.realtimeSinceStartup.
		/// </summary>
		private const float SkyTonightEventsUpdateInterval = 10 * 60f;
		[SerializeField]
		private NavigationBar skyTonightBar;
		[SerializeField]
		private Control skyTonightBarBackground;
		[SerializeField]
		private SkyTonightView _skyTonight;
		[SerializeField]
		private ClippingPanel _detailsListClippingPanel;
		[SerializeField]
		private ListItem _skyTonightButton;
		[SerializeField]
		private Control _skyTonightButtonPlace;
		[SerializeField]
		private GameObject[] _skyTonightButtonVariants;

		private enum SkyTonightVariant
		{
			Simple = 0,
			BigIcon,
			SmallIcon,
		}

		/// <summary>
		/// Makes SetupSkyTonightView hide the panel and its bar only on its first call, so later
		/// calls only redo the layout.
		/// </summary>
		private bool _isSkyTonightInit = false;
		private Location _lastLocation;
		private float _lastSkyTonightUpdateTimestamp;

		public override void Awake()
		{
			base.Awake();

			// Starts with the button hidden and the list pushed down only by the bar's height.
			// WillOpen later adds room for the button.
			SetupSkyTonightView(false);
			_detailsListClippingPanel.SetActive(false);
			_skyTonightButton.OnButtonClick = who => OpenSkyTonight();
			skyTonightBar.GetChild<Button>("BackButton").OnButtonClick = who => CloseSkyTonight();
		}

		/// <summary>
		/// Sky Tonight and its bar over the news; its events are asked for again once they are
		/// older than the update interval or the observer has moved since.
		/// </summary>
		private void OpenSkyTonight()
		{
			Audio.PlayClick();
			_skyTonight.SetActive(true);
			skyTonightBar.SetActive(true);
			var location = SkyCore.navigator.GetObserver().CurrentLocation;
			// Either condition triggers a request. For example, opened at 100 s and again at 650 s
			// from the same place gives 550 < 600, so the events already loaded are kept.
			if (_lastLocation != location || Time.realtimeSinceStartup - _lastSkyTonightUpdateTimestamp > SkyTonightEventsUpdateInterval)
			{
				_lastLocation = location;
				_lastSkyTonightUpdateTimestamp = Time.realtimeSinceStartup;
				_skyTonight.SubscribeAndRequest();
			}
		}

		private void CloseSkyTonight()
		{
			Audio.PlayClick();
			_skyTonight.SetActive(false);
			skyTonightBar.SetActive(false);
		}

		public override void OnBackButtonPressed()
		{
			// Back closes the panel first, so the view itself is left only when the panel is
			// already hidden.
			if (_skyTonight.gameObject.activeSelf)
				CloseSkyTonight();
			else
				base.OnBackButtonPressed();
		}

		private void SetupSkyTonightView(bool isButtonEnabled)
		{
			if (!_isSkyTonightInit)
			{
				_skyTonight.SetActive(false);
				skyTonightBar.SetActive(false);
				_isSkyTonightInit = true;
			}
			if (!isButtonEnabled)
			{
				list.clippingPanel.BorderMax.y = bar.DesignSize.y;
			}
			else
			{
				// Example: a 44-unit bar and a 60-unit button place put the clipping top border at
				// 104, and the list's border at 106.
				list.clippingPanel.BorderMax.y = bar.DesignSize.y + _skyTonightButtonPlace.DesignSize.y;
			}

			if (_skyTonightButton != null)
			{
				_skyTonightButton.SetActive(isButtonEnabled);
			}
			list.BorderMax.y = list.clippingPanel.BorderMax.y + 2;
		}

		public override void WillOpen()
		{
			base.WillOpen();
			SetupSkyTonightView(true);
		}

		protected override void OnSelectItem(NewsFeedItem item)
		{
			_detailsListClippingPanel.SetActive(true);
			base.OnSelectItem(item);
		}

		protected override void OnShiftAnimationFinished()
		{
			bool isItemOpened = IsItemOpened;
			// Hides the details panel only once the animation has finished and no item is open, so
			// it stays visible while sliding back.
			if (!isItemOpened)
			{
				_detailsListClippingPanel.SetActive(false);
			}
			base.OnShiftAnimationFinished();
		}
	}
}
