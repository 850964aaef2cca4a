/*
 * Shows one video in the thumbnail grid: a localized title, a thumbnail image, and one centre
 * element chosen from the wheel, the play button and the lock button. SWKVideosList creates each
 * view and sets SWKVideosView, VideoItem and IsLocked. It calls ApplyImage once the thumbnail is
 * available, and that call swaps the wheel for the play or lock button. The static XPadding is
 * shared by every instance; the list sets it, and both OnLayout and CalcItemHeight read it.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class SWKVideoItemView : Control
	{
		public SWKVideosView SWKVideosView { get; set; }

		[SerializeField] private SpriteText _title;
		[SerializeField] private Sprite _image;
		[SerializeField] private Button _playButton;
		[SerializeField] private Button _lockButton;
		[SerializeField] private Control _border;
		[SerializeField] private Control _wheel;

		private SWKVideoItem _videoItem;

		/// <summary>
		/// Height reserved under the image for the title; CalcItemHeight adds it.
		/// </summary>
		private static readonly int TitleSpace = 24;
		/// <summary>
		/// Shared and mutable: the list writes 1 in portrait or BaseXPadding otherwise before
		/// rebuilding rows.
		/// </summary>
		public static float XPadding = 6;
		public static readonly float BaseXPadding = 6;

		void Start()
		{
			// Plain assignment replaces any handler already on these buttons.
			_playButton.OnButtonClick = playButton_OnButtonClicked;
			_lockButton.OnButtonClick = lockButton_OnButtonClicked;
		}

		void OnDestroy()
		{
			UnloadAssets();
		}

		public override void OnLayout()
		{
			base.OnLayout();

			// The total width is rebuilt first, so a padding change keeps the overall width:
			// design 100 with borders 6 and 6 gives 112, and with XPadding 1 the borders become 1
			// and the design width 110.
			float borderWidth = _border.DesignSize.x + _border.BorderMin.x + _border.BorderMax.x;
			float newX = XPadding;
			_border.BorderMin.x = _border.BorderMax.x = newX;
			_border.DesignSize.x = borderWidth - _border.BorderMin.x - _border.BorderMax.x;
		}

		public SWKVideoItem VideoItem
		{
			get
			{
				return _videoItem;
			}

			set
			{
				_videoItem = value;

				// A null item is stored, but the previous title text stays.
				if (_videoItem == null)
				{
					return;
				}

				// Falls back to Name when no tag is set; the localization list is passed only when
				// it is non-empty.
				var key = string.IsNullOrEmpty(_videoItem.LocalizationTag) ? _videoItem.Name : _videoItem.LocalizationTag;
				_title.Text = !string.IsNullOrEmpty(_videoItem.LocalizationList) ? Localization.Localize(key, _videoItem.LocalizationList) : Localization.Localize(key);
			}
		}

		private bool _isLocked = false;

		public bool IsLocked
		{
			get
			{
				return _isLocked;
			}

			set
			{
				_isLocked = value;

				// While the wheel is showing, only the flag is stored; ApplyImage later picks the
				// button from it.
				if (!_wheel.gameObject.activeSelf)
				{
					EnableCenterElement(IsLocked ? _lockButton : _playButton);
				}
			}
		}

		// this method should be called not earlier than Start()
		public void ApplyImage(Texture2D tex)
		{
			// Runs before the null check, so the wheel is replaced even when no texture is given.
			EnableCenterElement(IsLocked ? _lockButton : _playButton);

			if (tex == null)
			{
				return;
			}

			if (_image.material && _image.material.name != "SimpleColored")
			{
				Material mat = (Material)Instantiate(Resources.Load("Materials/SimpleColored"));
				_image.SetMaterial(mat);
			}

			_image.SetTexture(tex);
			_image.color = new Color(1f, 1f, 1f, 1f);
		}

		/// <summary>
		/// Detaches the texture from the shared material only when every link in the chain exists;
		/// the texture itself is not destroyed here.
		/// </summary>
		private void UnloadAssets()
		{
			if (_image.optionalTexture == null)
			{
				return;
			}

			MeshRenderer mr = _image.GetComponent<MeshRenderer>();

			if (mr == null)
			{
				return;
			}

			Material mat = mr.sharedMaterial;

			if (mat == null)
			{
				return;
			}

			if ((mat.mainTexture as Texture2D) == null)
			{
				return;
			}

			mat.mainTexture = null;
			_image.optionalTexture = null;
		}

		/// <summary>
		/// Activates only the control passed in and deactivates the other two, calling SetActive
		/// only when the state differs; a control outside the three hides all of them.
		/// </summary>
		private void EnableCenterElement(Control control)
		{
			bool isActive = false;

			isActive = _wheel == control;

			if (isActive != _wheel.gameObject.activeSelf)
			{
				_wheel.gameObject.SetActive(isActive);
			}

			isActive = _playButton == control;

			if (isActive != _playButton.gameObject.activeSelf)
			{
				_playButton.gameObject.SetActive(isActive);
			}

			isActive = _lockButton == control;

			if (isActive != _lockButton.gameObject.activeSelf)
			{
				_lockButton.gameObject.SetActive(isActive);
			}
		}

		public static float CalcItemHeight(float itemWidth)
		{
			// Image height at 16:9 of the width minus both paddings, plus the title: width 200
			// with XPadding 6 gives 188*9/16 + 24 = 129.75.
			return (itemWidth - 2 * XPadding) * 9 / 16 + TitleSpace;
		}

		protected void playButton_OnButtonClicked(Button b)
		{
			if (VideoItem == null)
			{
				return;
			}
			// Logged before the reachability check, so offline taps are counted but nothing plays.
			Evrerel.Metrics.Analytics.LogEvent("SWKMovie", "PlayItem", VideoItem.Name);

			if (Evrerel.Network.Reachability.NetworkReachability == NetworkReachability.NotReachable)
			{
				return;
			}

			SWKVideosManager.Instance.RegisterItemPlayClick(VideoItem);

			if (SWKVideosView != null)
			{
				// The click is registered even without a view; playback starts only inside the
				// fade callback.
				SWKVideosView.FadeOutFadeIn(fadeOutCompleted => Handheld.PlayFullScreenMovie(VideoItem.Url, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit));
			}
		}

		protected void lockButton_OnButtonClicked(Button b)
		{
			// VideoItem is forwarded as is, even when null.
			SWKVideosManager.Instance.RegisterLockedItemClick(VideoItem);
		}
	}
}
