/*
 * A horizontal ruler for choosing one of ValuesNames. It draws a tick every _lineStride units, a
 * long labelled tick every _linesPerValueIndex ticks, and a fixed center line that marks the
 * selection. OnLayout rebuilds just enough ticks to cover the width plus one long stride on each
 * side whenever the size or the names change. Scrolling never moves the nest more than one long
 * stride. Instead, the offset is split into whole value steps, which relabel the fixed labels, and
 * a remainder, which shifts the nest. Taps, drags and swipes map positions to indices, raise
 * SelectedValueIndexChanged, and snap or animate to the chosen value.
 */
using UnityEngine;
using Evrerel.Interface;
using System.Collections.Generic;
using System;
using System.Collections;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.StarWalk
{
	public class PhotoParamControl : Control
	{
		public PhotoParamControl()
		{
		}

		// Refs:
		[SerializeField]
		private GameObject _linePrefab;
		[SerializeField]
		private GameObject _labelPrefab;
		private Sprite _centerLine;
		private Control _nest;

		// Scale lines and labels:
		private Sprite[] _lines;
		private SpriteText[] _labels;
		private int _zeroLabelIndex; // Index of zero value label: _labels[_zeroLabelIndex].
		private int _zeroLineIndex; // Index of zero line: _lines[_zeroLineIndex].

		// Config:
		[SerializeField]
		private int _centerLineHeight = 4;
		[SerializeField]
		private int _centerShift;
		[SerializeField]
		private int _lineStride = 6;
		[SerializeField]
		private int _shortLineHeight = 4;
		[SerializeField]
		private int _mediumLineHeight = 6;
		[SerializeField]
		private int _longLineHeight = 8;
		[SerializeField]
		private int _longLineBorderMaxY = 0;
		[SerializeField]
		private int _linesPerValueIndex = 10;
		[SerializeField]
		private int _labelOffset;

		// Layout state:
		private Vector2 _prevSize;
		/// <summary>
		/// Set by a size change or by SetValueNames, and cleared only when a rebuild actually runs.
		/// </summary>
		private bool _needsFullLayout;

		private Color _itemColor;
		private Color _selectedItemColor;

		// Selected index and value stuff:

		public int SelectedValueIndex { get; private set; }
		public string[] ValuesNames { get; private set; }

		public override void Awake()
		{
			base.Awake();

			_itemColor = Styles.Instance.ColorByKey("PhotoControlColor");
			_selectedItemColor = Styles.Instance.ColorByKey("PhotoControlSelectedColor");

			InitCenterLine();
			InitNest();
		}

		void OnDestroy()
		{
			Destroy(_centerLine.gameObject);
			_centerLine = null;

			DestroyLinesAndLabels();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			UpdateLayout(false);
		}

		#region Layout (minimum effort)

		public override void OnLayout()
		{
			base.OnLayout();

			Vector2 thisSize = size;
			if (thisSize != _prevSize)
			{
				_prevSize = thisSize;
				_needsFullLayout = true;
			}

			// The rebuild waits until names exist and the size is nonzero, so the flag stays
			// pending if SetValueNames runs before the first real layout.
			bool isValid =
				_needsFullLayout &&
				ValuesNames != null &&
				thisSize != Vector2.zero;
			if (isValid)
			{
				_needsFullLayout = false;

				// Places the center line on tick 0 of the shifted center.
				_centerLine.BorderMin.x = LineBorderMinX(ShiftedCenter(thisSize), 0, _centerLine);
				_nest.DesignSize.x = thisSize.x;
				UpdateLinesAndLabels(thisSize);
				UpdateLayout(false);
			}
		}

		#endregion // Layout

		public override void OnClick(Vector2 pos)
		{
			base.OnClick(pos);

			// Converts the touch x to design units relative to the shifted center, adds the
			// current offset, and rounds to the nearest value step. A touch 70 units right of
			// center, with offset 120 and stride 60, gives (int)(190/60 + 0.5) = 3. Out-of-range
			// results are dropped by SetSelectedValueIndex.
			float offset = pos.x 
				- (Screen.width - size.x) * 0.5f
				- this.position.x;

			offset /= PixelScale;
			offset -= ShiftedCenter(size);

			int newIndex = (int)((offset + _currentLayoutOffset) / LongLineStride + 0.5f);
			SetSelectedValueIndex(newIndex, true);
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			base.OnSlide(pos, deltaPos, deltaTime);

			// A fast swipe moves one value per 10 units against the swipe direction, so 35 to the
			// right steps back 3, clamped to range. An unchanged index or a slow release animates
			// back to the current value.
			if (Math.Abs(deltaPos.x) > 10f)
			{
				int index = SelectedValueIndex - (int)(deltaPos.x / 10f);
				index = Mathf.Clamp(index, 0, ValuesNames.Length - 1);

				if (index != SelectedValueIndex)
					SetSelectedValueIndex(index, true);
				else
					UpdateLayout(true);
			}
			else
			{
				UpdateLayout(true);
			}
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			base.OnMove(pos, deltaPos);

			// While dragging, the offset follows the finger and the index tracks the nearest
			// value, firing the event. Layout uses the raw offset, so the scale snaps only on
			// release.
			var deltaOffset = deltaPos.x / PixelScale;
			var newOffset = _currentLayoutOffset - deltaOffset;

			// Try to set index...
			var index = (int)(newOffset / LongLineStride + 0.5f);
			if (index != SelectedValueIndex)
			{
				SetSelectedValueIndex(index, false, true);
			}

			UpdateLayout(newOffset, false);
		}

		public void SetValueNames(string[] valueNames)
		{
			// Fewer than two names are ignored and the previous names are kept. The index resets
			// to 0 without raising the event, and the rebuild waits for the next OnLayout.
			if (valueNames == null || valueNames.Length <= 1)
				return;

			ValuesNames = valueNames;
			_needsFullLayout = true;

			SelectedValueIndex = 0;
		}

		#region Instantiating/resource management

		private Sprite InstantiateLine(Transform parent)
		{
			GameObject lineGO = Instantiate(_linePrefab, parent);
			lineGO.transform.localPosition = Vector3.zero;
			Sprite line = lineGO.GetComponent<Sprite>();
			return line;
		}

		private SpriteText InstantiateLabel(Transform parent)
		{
			GameObject labelGO = Instantiate(_labelPrefab, parent);
			labelGO.transform.localPosition = Vector3.zero;
			SpriteText label = labelGO.GetComponent<SpriteText>();
			return label;
		}

		private void InitCenterLine()
		{
			if (_centerLine != null)
			{
				return;
			}

			_centerLine = InstantiateLine(this.transform);
			_centerLine.gameObject.name = string.Format("Center {0}", _centerLine.gameObject.name);
			// A fresh array, so both anchors hold the enum's default value.
			_centerLine.Anchor = new anchor[2];
			_centerLine.DesignSize.y = _centerLineHeight;
			_centerLine.colorTag = "PhotoControlSelectedColor";

			UIUtils.ChangeStyleRecursively(_centerLine.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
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
			_nest.Anchor = new anchor[] {
				anchor.MIN_SIDE,
				anchor.BOTH_SIDE
			};
		}

		private void UpdateLinesAndLabels(Vector2 thisSize)
		{
			DestroyLinesAndLabels();

			var lineList = new List<Sprite>();
			var labelList = new List<SpriteText>();

			var center = ShiftedCenter(thisSize);
			var i = 0;
			// Builds from tick 0 leftward until a tick lies more than one long stride past the
			// left edge. The list is then reversed so the arrays run left to right with tick 0
			// last. For width 200, stride 6 and tick width 2, the center is 100 and tick i sits at
			// 99+6i. The loop ends after i = -27, giving 28 lines, _zeroLineIndex 27, labels at 0,
			// -10 and -20, and _zeroLabelIndex 2. The extra stride covers the nest shifting left
			// by up to that much.
			while (true)
			{
				var line = InstantiateScaleLine(center, i);
				lineList.Add(line);

				// In C#, -10 % 10 is 0, so negative multiples get labels too.
				if (i % _linesPerValueIndex == 0)
				{
					var label = InstantiateScaleLabel(center, i);
					labelList.Add(label);
				}

				if (line.BorderMin.x + LongLineStride < 0)
					break;

				--i;
			}

			// Reverse list.
			lineList.Reverse();
			labelList.Reverse();

			_zeroLineIndex = lineList.Count - 1;
			_zeroLabelIndex = labelList.Count - 1;

			i = 1;
			// Continues rightward from tick 1 until a tick lies more than one long stride past the
			// right edge.
			while (true)
			{
				var line = InstantiateScaleLine(center, i);
				lineList.Add(line);

				if (i % _linesPerValueIndex == 0)
				{
					var label = InstantiateScaleLabel(center, i);
					labelList.Add(label);
				}

				if (line.BorderMin.x - LongLineStride > thisSize.x)
					break;

				++i;
			}

			_lines = lineList.ToArray();
			_labels = labelList.ToArray();
		}

		private void DestroyLinesAndLabels()
		{
			if (_lines != null)
			{
				for (int i = 0; i < _lines.Length; ++i)
				{
					Destroy(_lines[i].gameObject);
				}

				_lines = null;
			}

			if (_labels != null)
			{
				for (int i = 0; i < _labels.Length; ++i)
				{
					Destroy(_labels[i].gameObject);
				}

				_labels = null;
			}
		}

		private bool HasMediumLines
		{
			// Medium ticks exist only when the halfway point falls on a whole tick.
			get { return _linesPerValueIndex % 2 == 0; }
		}

		private int LongLineStride
		{
			get { return _linesPerValueIndex * _lineStride; }
		}

		private SpriteText InstantiateScaleLabel(int center, int i)
		{
			var label = InstantiateLabel(_nest.transform);

			label.gameObject.layer = gameObject.layer;

			label.Anchor = new anchor[2];
			label.BorderMin.y = _labelOffset + _centerLineHeight;
			label.BorderMin.x = LineBorderMinX(center, i, label);

			// Placeholder text, which is replaced by value names on the next offset update.
			label.Text = i.ToString();

			UIUtils.ChangeStyleRecursively(label.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return label;
		}

		private Sprite InstantiateScaleLine(int center, int i)
		{
			var line = InstantiateLine(_nest.transform);

			line.gameObject.layer = gameObject.layer;

			line.Anchor = new anchor[] {
				anchor.MIN_SIDE,
				anchor.MAX_SIDE
			};

			line.DesignSize.y = ChooseLineHeight(i);
			// The cast applies before halving. Heights 8 and 4 give 2, which centers a short tick
			// within the long tick's span, plus _longLineBorderMaxY.
			line.BorderMax.y = (int)(_longLineHeight - line.DesignSize.y) * 0.5f + _longLineBorderMaxY;

			line.BorderMin.x = LineBorderMinX(center, i, line);

			UIUtils.ChangeStyleRecursively(line.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return line;
		}

		private int ChooseLineHeight(int i)
		{
			// With the defaults, every 10th tick is long, every 5th is medium and the rest are
			// short. This holds for negative i, since multiples leave remainder 0.
			if (i % _linesPerValueIndex == 0)
				return _longLineHeight;

			if (HasMediumLines && i % (_linesPerValueIndex / 2) == 0)
				return _mediumLineHeight;

			return _shortLineHeight;
		}

		private int ShiftedCenter(Vector2 thisSize)
		{
			// Rounds the half width (201 gives 101), then adds _centerShift.
			return (int)(thisSize.x * 0.5f + 0.5f) + _centerShift;
		}

		private int LineBorderMinX(int center, int i, Control control)
		{
			// Centers the control on tick i: center 100, i 3 and width 5 give 100 + 18 - 3 = 115.
			return center + i * _lineStride - (int)(control.DesignSize.x * 0.5f + 0.5f);
		}

		#endregion // Instantiating/resource management

		private void UpdateLayout(bool animated)
		{
			// Index 2 with stride 60 maps to offset 120.
			float offset = SelectedValueIndex * LongLineStride;

			UpdateLayout(offset, animated);

		}

		private Coroutine _updateLayoutCoroutine;
		private float _currentLayoutOffset;

		private void UpdateLayout(float offset, bool animated)
		{
			// Stops any running animation so only one source drives the offset.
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
			// No-op until the first rebuild has created lines and labels.
			if (_lines == null || _labels == null || ValuesNames == null || _nest == null)
				return;

			_currentLayoutOffset = offset;

			// Resize nest...
			var n = (int)(offset / LongLineStride);
			var shift = offset - LongLineStride * n;
			_nest.BorderMin.x = -shift;

			// Adjust labels text.
			for (int i = 0; i < _labels.Length; ++i)
			{
				int index = i + n - _zeroLabelIndex;
				_labels[i].Text = (index >= 0 && index < ValuesNames.Length) ? ValuesNames[index] : string.Empty;
			}

			// Adjust label color.
			float relativeShift = shift / LongLineStride;
			// The two labels crossfade. At shift 30 (half a step) both are an even blend; at shift
			// 0 the zero label is fully selected.
			_labels[_zeroLabelIndex].color		= (1 - relativeShift) * _selectedItemColor + relativeShift * _itemColor;
			_labels[_zeroLabelIndex + 1].color	= relativeShift * _selectedItemColor + (1 - relativeShift) * _itemColor;

			// Adjust lines color.
			const int control_items = 10;
			// Ticks right of tick 0 light up as they cross the center. Shift 30 with stride 6
			// fully selects tick 5 and fades the ticks within one stride of it.
			for (int i = 0; i < (int)control_items; ++i)
			{
				float absDiff = Math.Min(1, Math.Abs(shift - i * _lineStride) / _lineStride);
				_lines[i + _zeroLineIndex].color = (1 - absDiff) * _selectedItemColor + absDiff * _itemColor;
			}

			// Applies the new BorderMin.x to the nest.
			_nest.Layout(_nest.parent);
		}





		private IEnumerator UpdateLayoutCoroutine(float offset)
		{
			Vector2 thisSize = size;
			// Starts from the offset last drawn, so an interrupted drag or animation continues
			// smoothly.
			float oldOffset = _currentLayoutOffset;

			float duration = 0.5f;
			float time = 0;
			while (time < duration)
			{
				yield return null;

				time += Time.deltaTime;
				float t = Math.Min(1, time / duration);
				// Smoothstep 3t² - 2t³ eases in and out over 0.5 s and reaches the target exactly
				// at t = 1.
				t = -2 * t * t * t + 3 * t * t;

				UpdateLayoutForOffsetInternal(oldOffset * (1 - t) + t * offset);
			}

			_updateLayoutCoroutine = null;

			yield break;
		}

		public void SetSelectedValueIndex(int index, bool animated)
		{
			SetSelectedValueIndex(index, animated, false);
		}

		/// <summary>
		/// noUpdateLayout lets OnMove change the index while keeping the finger-driven offset.
		/// Out-of-range and unchanged indices are silently ignored.
		/// </summary>
		private void SetSelectedValueIndex(int index, bool animated, bool noUpdateLayout)
		{
			if (ValuesNames == null)
			{
				return;
			}

			if (index < 0 || index >= ValuesNames.Length)
			{
				return;
			}

			if (SelectedValueIndex == index)
			{
				return;
			}

			SelectedValueIndex = index;
			// The event fires before relayout.
			OnSelectedValueIndexChanged(index);

			if (!noUpdateLayout)
				UpdateLayout(animated);
		}

		public event Action<PhotoParamControl, int> SelectedValueIndexChanged;

		protected void OnSelectedValueIndexChanged(int index)
		{
			if (SelectedValueIndexChanged != null)
				SelectedValueIndexChanged(this, index);
		}
	}
}
