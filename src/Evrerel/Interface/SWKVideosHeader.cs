/*
 * Header above the videos list, holding a title and an optional bottom part. The bottom part has
 * two captions, two buttons and a six-digit hours, minutes and seconds timer. Setters that change
 * height mark _needHeightUpdate. OnLayout then lays out the title, recomputes this header's height
 * and lays the header out again. A change in width also resizes both buttons to fit their
 * captions. The left button reports its click and closes the view; the right one only reports.
 */
using System;

using UnityEngine;

namespace Evrerel.Interface
{
	public class SWKVideosHeader : Control
	{
		[SerializeField] private SWKVideosView _swkVideosView;
		[SerializeField] private SpriteText _title;
		[SerializeField] private Control _bottomPart;
		[SerializeField] private Control _timer;
		[SerializeField] private SpriteText _leftCaption;
		[SerializeField] private SpriteText _rightCaption;
		[SerializeField] private Button _leftButton;
		[SerializeField] private Button _rightButton;
		[SerializeField] private SpriteText _leftButtonCaption;
		[SerializeField] private SpriteText _rightButtonCaption;
		[SerializeField] private SpriteText _h10;
		[SerializeField] private SpriteText _h01;
		[SerializeField] private SpriteText _m10;
		[SerializeField] private SpriteText _m01;
		[SerializeField] private SpriteText _s10;
		[SerializeField] private SpriteText _s01;

		/// <summary>
		/// Starts at 0, so the first layout with a real width resizes the buttons and the height.
		/// </summary>
		private float _prevWidth;
		private bool _needHeightUpdate;

		void Start()
		{
			_leftButton.OnButtonClick += (_) =>
			{
				SWKVideosManager.Instance.RegisterHeaderLeftButtonClick();
				_swkVideosView.Close();
			};

			_rightButton.OnButtonClick += (_) =>
			{
				SWKVideosManager.Instance.RegisterHeaderRightButtonClick();
			};
		}

		public override void OnLayout()
		{
			base.OnLayout();

			float screenWidth = size.x; // px conversion is not needed here

			if (_prevWidth != screenWidth)
			{
				_prevWidth = screenWidth;
				_needHeightUpdate = true;
				SetSufficientWidthForButtons();
			}

			if (_needHeightUpdate)
			{
				_needHeightUpdate = false;
				// The title is laid out before SetSufficientHeight reads its size, and this header
				// is laid out after its DesignSize.y changes; reordering these would use stale
				// sizes.
				_title.Layout(_title.get_parent());
				SetSufficientHeight();
				Layout(get_parent());
			}
		}

		/// <summary>
		/// Sums the title's height and both of its vertical borders, plus the bottom part when it
		/// is active. Example: a title of 20 with borders 4 and 4, a caption of 14+2 and a button
		/// of 30+4 give a bottom of 50 and a header of 78.
		/// </summary>
		private void SetSufficientHeight()
		{
			float height = _title.BorderMax.y + _title.DesignSize.y + _title.BorderMin.y;

			if (_bottomPart.gameObject.activeSelf)
			{
				float bottomHeight = 0f;

				if (AreCaptionsEnabled)
				{
					// Only the right caption and the right button are measured; the left ones do
					// not affect the height.
					bottomHeight += _rightCaption.DesignSize.y + _rightCaption.BorderMin.y;
				}

				bottomHeight += _rightButton.DesignSize.y + _rightButton.BorderMin.y;

				_bottomPart.DesignSize.y = (int)(bottomHeight);
				height += _bottomPart.DesignSize.y;
			}

			DesignSize.y = (int)height;
		}

		/// <summary>
		/// Each button takes the smaller of half the header width minus its borders and its caption
		/// text plus padding. Example: 320 wide with borders 8 and 8 caps at 144, and a 60-wide
		/// caption with padding 10 and 10 gives 80.
		/// </summary>
		private void SetSufficientWidthForButtons()
		{
			_leftButton.DesignSize.x = Math.Min
			(
				(0.5f * size.x) - _leftButton.BorderMin.x - _leftButton.BorderMax.x,
				_leftButtonCaption.GetTextWidth(_leftButtonCaption.Text) + _leftButtonCaption.BorderMin.x + _leftButtonCaption.BorderMax.x
			);

			_rightButton.DesignSize.x = Math.Min
			(
				(0.5f * size.x) - _rightButton.BorderMin.x - _rightButton.BorderMax.x,
				_rightButtonCaption.GetTextWidth(_rightButtonCaption.Text) + _rightButtonCaption.BorderMin.x + _rightButtonCaption.BorderMax.x
			);
		}

		public string TitleText
		{
			get
			{
				return _title.Text;
			}

			set
			{
				_title.Text = value;
				// Only marks the height; it is applied on the next OnLayout.
				_needHeightUpdate = true;
			}
		}

		public string LeftCaptionText
		{
			get
			{
				return _leftCaption.Text;
			}

			set
			{
				_leftCaption.Text = value;
			}
		}

		public string RightCaptionText
		{
			get
			{
				return _rightCaption.Text;
			}

			set
			{
				_rightCaption.Text = value;
			}
		}

		public string LeftButtonText
		{
			get
			{
				return _leftButtonCaption.Text;
			}

			set
			{
				_leftButtonCaption.Text = value;
				// The width is recomputed at once from the current size.x.
				SetSufficientWidthForButtons();
			}
		}

		public string RightButtonText
		{
			get
			{
				return _rightButtonCaption.Text;
			}

			set
			{
				_rightButtonCaption.Text = value;
				SetSufficientWidthForButtons();
			}
		}

		public TimeSpan Time
		{
			get
			{
				// Convert.ToInt32 throws FormatException if a digit text is not numeric.
				int h10 = System.Convert.ToInt32(_h10.Text);
				int h01 = System.Convert.ToInt32(_h01.Text);
				int m10 = System.Convert.ToInt32(_m10.Text);
				int m01 = System.Convert.ToInt32(_m01.Text);
				int s10 = System.Convert.ToInt32(_s10.Text);
				int s01 = System.Convert.ToInt32(_s01.Text);

				int h = (h10 * 10) + h01;
				int m = (m10 * 10) + m01;
				int s = (s10 * 10) + s01;

				// TimeSpan normalizes the parts, so 99 hours becomes 4 days 3 hours.
				TimeSpan time = new TimeSpan(h, m, s);

				return time;
			}

			set
			{
				// Whole days are folded into hours, and the tens digit is capped at 9 while the
				// units digit stays hours % 10, so 125 hours shows 95.
				_h10.Text = Math.Min(9, (value.Days * 24 + value.Hours) / 10).ToString();
				_h01.Text = ((value.Days * 24 + value.Hours) % 10).ToString();
				_m10.Text = (value.Minutes / 10).ToString();
				_m01.Text = (value.Minutes % 10).ToString();
				_s10.Text = (value.Seconds / 10).ToString();
				_s01.Text = (value.Seconds % 10).ToString();
			}
		}

		public bool AreCaptionsEnabled
		{
			get
			{
				return _leftCaption.gameObject.activeSelf;
			}

			set
			{
				if (value != _leftCaption.gameObject.activeSelf)
				{
					_leftCaption.gameObject.SetActive(value);
				}

				if (value != _rightCaption.gameObject.activeSelf)
				{
					_rightCaption.gameObject.SetActive(value);
				}

				// Caption state counts toward the height, so it is marked for the next layout.
				_needHeightUpdate = true;
			}
		}

		public bool IsTimerEnabled
		{
			get
			{
				return _timer.gameObject.activeSelf;
			}

			set
			{
				if (value != _timer.gameObject.activeSelf)
				{
					_timer.gameObject.SetActive(value);
				}

				// Keeps the timer and the left button exclusive: the left button shows exactly
				// when the timer is hidden.
				if (value == _leftButton.gameObject.activeSelf)
				{
					_leftButton.gameObject.SetActive(!value);
				}
			}
		}

		public bool IsBottomPartEnabled
		{
			get
			{
				return _bottomPart.gameObject.activeSelf;
			}

			set
			{
				// The height is not marked here; SetSufficientHeight reads this state on the next
				// width, title or caption change.
				if (value != _bottomPart.gameObject.activeSelf)
				{
					_bottomPart.gameObject.SetActive(value);
				}
			}
		}

		public bool IsLeftButtonClickable
		{
			get
			{
				return _leftButton.MouseControl;
			}

			set
			{
				// Toggles input on the button without hiding it.
				_leftButton.MouseControl = value;
			}
		}

		public bool IsRightButtonClickable
		{
			get
			{
				return _rightButton.MouseControl;
			}

			set
			{
				_rightButton.MouseControl = value;
			}
		}
	}
}
