/*
 * A horizontal strip with one label per photo mode that centers the selected label and fades each
 * label's color by its distance from the center. Awake builds a nest child and packs the labels
 * side by side inside it. Selection changes come from label taps, horizontal swipes or
 * SetSelectedMode; each raises SelectedModeChanged and then recenters the strip. Recentering
 * either snaps at once or runs a half-second coroutine, and any running coroutine is stopped first
 * so only one animation moves the nest. Item index and (int)Mode are treated as the same number
 * throughout.
 */
using UnityEngine;
using Evrerel.Interface;
using System;
using System.Collections.Generic;
using System.Collections;
using Mode = Evrerel.StarWalk.PhotoModeControl.Mode;

namespace Evrerel.StarWalk
{
	public class PhotoModeControl : Control
	{
		public PhotoModeControl()
		{
		}

		/// <summary>
		/// Values must stay 0 to n-1 in declaration order, because items are created and looked up
		/// by casting indices to Mode. Every value also needs an entry in _modeTagMap, or InitItems
		/// throws on the lookup.
		/// </summary>
		public enum Mode
		{
			Manual,
			Auto,
			Star,
			Moon,
			Land
		}

		/// <summary>
		/// Auto starts out selected, so its label is centered on first layout without any change
		/// event.
		/// </summary>
		private Mode _selectedMode = Mode.Auto;
		public Mode SelectedMode
		{
			get { return _selectedMode; }
			private set { _selectedMode = value; }
		}

		private Dictionary<Mode, string> _modeTagMap = new Dictionary<Mode, string>()
		{
			{ Mode.Manual, "PhotoModeManual" },
			{ Mode.Auto, "PhotoModeAuto" },
			{ Mode.Star, "PhotoModeStar" },
			{ Mode.Moon, "PhotoModeMoon" },
			{ Mode.Land, "PhotoModeLand" }
		};

		private Color _itemColor;
		private Color _selectedItemColor;

		[SerializeField]
		private GameObject _itemPrefab;
		private PhotoModeItem[] _items;
		/// <summary>
		/// Child control whose BorderMin.x acts as the scroll position of the whole strip.
		/// </summary>
		private Control _nest;

		private Coroutine _updateLayoutCoroutine;

		public override void Awake()
		{
			base.Awake();

			_itemColor = Styles.Instance.ColorByKey("PhotoControlColor");
			_selectedItemColor = Styles.Instance.ColorByKey("PhotoControlSelectedColor");

			InitNest();
			InitItems();

			Layout(parent);

			// Items are packed left to right by measured text width. With widths 40 and 60, item 0
			// starts at 0, item 1 starts at 40, and the nest gets width 100.
			float widthSum = 0;
			for (int i = 0; i < _items.Length; ++i)
			{
				PhotoModeItem item = _items[i];

				// Anchoring to the left makes BorderMin.x an offset from the nest's left edge.
				item.Anchor[0] = anchor.MIN_SIDE;

				float width = item.Text.BorderMin.x + item.Text.BorderMax.x + item.Text.RealTextWidth;
				item.DesignSize.x = width;
				widthSum += width;

				if (i > 0)
				{
					item.BorderMin.x = _items[i - 1].BorderMin.x + _items[i - 1].DesignSize.x;
				}
				else
				{
					item.BorderMin.x = 0;
				}
			}

			_nest.DesignSize.x = widthSum;
		}

		void Start()
		{
			// Start and OnEnable both snap to the selected mode without animation.
			UpdateLayout(false);
		}

		void OnDestroy()
		{
			for (int i = 0; i < _items.Length; ++i)
				Destroy(_items[i].gameObject);
			_items = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateLayout(false);
		}

		private void InitNest()
		{
			if (_nest != null)
			{
				return;
			}

			GameObject nestGameObject = new GameObject("Nest");
			nestGameObject.transform.parent = this.transform;
			nestGameObject.transform.localPosition = Vector3.zero;

			_nest = nestGameObject.AddComponent<Control>();
			// Left-anchored horizontally and stretched vertically with zero borders, so the nest
			// fills the height and only its x offset moves.
			_nest.Anchor = new anchor[] {
				anchor.MIN_SIDE,
				anchor.BOTH_SIDE
			};
			_nest.BorderMin = _nest.BorderMax = Vector2.zero;
		}

		private void InitItems()
		{
			if (_items != null)
			{
				return;
			}

			int count = Enum.GetValues(typeof(Mode)).GetLength(0);
			_items = new PhotoModeItem[count];
			for (int i = 0; i < count; i++)
			{
				GameObject go = Instantiate(_itemPrefab);
				PhotoModeItem button = go.GetComponent<PhotoModeItem>();

				// Every row takes this control's height.
				button.DesignSize.y = DesignSize.y;

				button.Text.Text = Localization.Localize(_modeTagMap[(Mode)i]);

				UIUtils.ChangeStyleRecursively(button.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

				button.transform.parent = _nest.transform;
				button.transform.localPosition = Vector3.zero;

				// Copied into a local so each delegate keeps its own mode rather than sharing the
				// loop variable.
				Mode modeCaptured = (Mode)i;
				button.OnButtonClick = delegate (Button who)
				{
					SetSelectedMode(modeCaptured, true);
				};

				_items[i] = button;
			}
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			base.OnSlide(pos, deltaPos, deltaTime);

			// Only horizontal moves over 10 units count. A rightward swipe steps to the previous
			// mode and a leftward one to the next, and the bounds check ignores swipes past either
			// end.
			if (Math.Abs(deltaPos.x) > 10f)
			{
				int diff = deltaPos.x > 0 ? -1 : 1;
				int newIndex = (int)SelectedMode + diff;
				if (_items != null && newIndex >= 0 && newIndex < _items.Length)
				{
					SetSelectedMode((Mode)newIndex, true);
				}
			}
		}

		public override bool IsScrollable()
		{
			return true;
		}

		public void SetSelectedMode(Mode mode, bool animated)
		{
			// Reselecting the current mode raises no event and leaves any running animation alone.
			if (SelectedMode == mode)
			{
				return;
			}

			SelectedMode = mode;

			// The event fires before relayout, so handlers see the new mode while the strip still
			// shows the old position.
			OnSelectedModeChanged(mode);

			UpdateLayout(animated);
		}

		private void UpdateLayout(bool animated)
		{
			int current = (int)SelectedMode;
			PhotoModeItem item = _items[current];
			// Offset is the selected item's center in nest coordinates; BorderMin.x 40 and width
			// 60 give 70.
			float offset = item.BorderMin.x + item.DesignSize.x * 0.5f;

			if (_updateLayoutCoroutine != null)
			{
				StopCoroutine(_updateLayoutCoroutine);
				_updateLayoutCoroutine = null;
			}

			if (!animated)
				UpdateLayoutForOffsetInternal(offset);
			else
				_updateLayoutCoroutine = StartCoroutine(UpdateLayoutCoroutine(offset));
		}

		private void UpdateLayoutForOffsetInternal(float offset)
		{
			if (_items == null || _nest == null)
				return;

			// Resize nest...
			Vector2 thisSize = size / PixelScale;
			// Shifts the nest so the point at offset sits at the control's middle. Width 200 and
			// offset 70 give BorderMin.x 30.
			_nest.BorderMin.x = thisSize.x * 0.5f - offset;

			// Adjust color.
			for (int i = 0; i < _items.Length; ++i)
			{
				PhotoModeItem item = _items[i];
				// A label blends from the selected color at the center to the plain color. Its
				// distance is divided by the mean width of itself and its neighbour toward the
				// center. At 30 units right with widths 60 and 40, 30/50 = 0.6, giving 40%
				// selected color. A label exactly at the center is fully selected; an end label
				// with no neighbour on that side keeps the plain color.
				float diffRatio = 1;
				float itemCenter = item.BorderMin.x + item.DesignSize.x * 0.5f - offset;
				PhotoModeItem neighbour = null;

				if (itemCenter > 0)
				{
					if (i > 0)
						neighbour = _items[i - 1];
				}
				else if (itemCenter < 0)
				{
					if (i < _items.Length - 1)
						neighbour = _items[i + 1];
				}
				else
				{
					diffRatio = 0;
				}

				if (neighbour != null)
				{
					diffRatio =
						Math.Min(1, Math.Abs(itemCenter) /
						(0.5f * (item.DesignSize.x + neighbour.DesignSize.x)));
				}

				item.Text.color = (1 - diffRatio) * _selectedItemColor + diffRatio * _itemColor;
			}
		}

		private IEnumerator UpdateLayoutCoroutine(float offset)
		{
			Vector2 thisSize = size / PixelScale;
			// Recovers the offset currently shown by inverting the BorderMin.x formula, so an
			// interrupted animation continues from where the strip is.
			float oldOffset = thisSize.x * 0.5f - _nest.BorderMin.x;

			float duration = 0.5f;
			float time = 0;
			while (time < duration)
			{
				// Each step waits one frame and then interpolates linearly. The ratio is clamped
				// to 1, so the last step lands exactly on the target.
				yield return null;

				time += Time.deltaTime;
				float ratio = Math.Min(1, time / duration);

				UpdateLayoutForOffsetInternal(oldOffset * (1 - ratio) + ratio * offset);
			}

			_updateLayoutCoroutine = null;

			yield break;
		}

		public event Action<PhotoModeControl, Mode> SelectedModeChanged;

		protected void OnSelectedModeChanged(Mode mode)
		{
			if (SelectedModeChanged != null)
				SelectedModeChanged(this, mode);
		}
	}
}
