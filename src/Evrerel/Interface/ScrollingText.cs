/*
 * Text label that scrolls its text horizontally when the text is wider than the label. Setting
 * Text measures the string; if it overflows, the shown text becomes the string twice with _spaces
 * spaces between, left aligned, and the scroll distance is the extra width of that doubled text.
 * Update moves Shift forward at _scrollSpeed and passes it and the fade borders to this label's
 * own material. After passing MaxShift it jumps back to 0 and waits _waitTime. When the label
 * width changes or the need to scroll flips, Update applies the stored text again.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using System.Text;

namespace Evrerel.Interface
{
    [UsedImplicitly]
    public class ScrollingText : SpriteText
    {
        #region Fields

        [SerializeField] private float   _leftFadeBorder;
        [SerializeField] private float   _rightFadeBorder;
        [SerializeField] private int     _spaces;
        [SerializeField] private float   _scrollSpeed;
        [SerializeField] private float   _waitTime;

        /// <summary>
        /// _realText is the text as the caller set it, while base.Text may hold the doubled copy;
        /// _scrollableWidth is the doubled width minus the single width, that is one copy plus the
        /// gap.
        /// </summary>
        private float                    _shift;
        private float                    _scrollableWidth;
        private float                    _textWidth;
        private string                   _realText;
        private float                    _waitTimeLeft;
        private float                    _prevTotalWidth;
        private HorizontalAlignment      _realAlignment;

        #endregion

        #region Properties

        public float Shift
        {
            get { return _shift; }
            set
            {
                _shift = value;
                TextMaterial.SetFloat("_Shift", value);
            }
        }

        public float TotalWidth
        {
            get { return size.x; }
        }

        public float ScrollingWidth
        {
            get { return TotalWidth - _leftFadeBorder - _rightFadeBorder; }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                _realText     = value;
                // Scaled by PixelScale so it can be compared with the label size.
                _textWidth    = GetTextSizeSimple(value).x * PixelScale;
                // Reset first so new text always starts from the left edge.
                Shift         = MinShift;

                if (NeedScrolling)
                {
                    var str = new StringBuilder(value.Length * 2 + _spaces);
                    str.Append(value);
                    str.Append(' ', _spaces);
                    str.Append(value);
                    horizontalAlignment = HorizontalAlignment.Left;
                    base.Text           = str.ToString();
                    // Example: text 100 wide with a 10-wide gap gives about 210 - 100 = 110, so
                    // shifting by 110 puts the second copy where the first began, and the jump
                    // back to 0 lines up with it.
                    _scrollableWidth    = GetTextSizeSimple(Text).x * PixelScale - _textWidth;
                    _waitTimeLeft       = _waitTime;
                    NeedFade            = true;
                }
                else
                {
                    horizontalAlignment = _realAlignment;
                    base.Text           = value;
                    _waitTimeLeft       = 0f;
                    NeedFade            = false;
                }
            }
        }

        public float MinShift
        {
            // Always 0.
            get { return Vector2.zero.x; }
        }

        public float MaxShift
        {
            get { return MinShift + _scrollableWidth; }
        }

        #endregion

        #region Monobehaviour

        public override void Awake()
        {
            // Captured before base.Awake so the setter can restore the configured alignment when
            // text stops overflowing.
            _realAlignment = horizontalAlignment;
            base.Awake();
            UpdateMesh();
            // A separate material copy keeps each label's shader values its own.
            TextMaterial = (Material)UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/ScrollingText"));
            NeedFade = NeedScrolling;
        }

        protected override void Update()
        {
            var totalWidth = TotalWidth;
            // IsScrolling is true while the doubled text is shown; the setter runs again when the
            // label is resized or the overflow state no longer matches what is shown.
            if (_prevTotalWidth != totalWidth || NeedScrolling != IsScrolling) Text = _realText;
            _prevTotalWidth = totalWidth;

            if (NeedScrolling)
            {
                TextMaterial.SetFloat("_LeftFadeBorder", _leftFadeBorder);
                TextMaterial.SetFloat("_RightFadeBorder", _rightFadeBorder);
                TextMaterial.SetFloat("_Width", ScrollingWidth);

                var deltaTime = Time.deltaTime;
                // While waiting, Shift is held at 0 and deltaTime becomes the overshoot, so it is
                // positive only in the frame the wait runs out. For example, 0.05 left and a 0.1
                // frame gives -0.05 left and 0.05.
                if (_waitTimeLeft > 0f)
                {
                    _waitTimeLeft -= deltaTime;
                    deltaTime = -_waitTimeLeft;
                    Shift = MinShift;
                }

                if (deltaTime > 0f)
                {
                    var newShift = Shift + Time.deltaTime * _scrollSpeed;
                    // Passing the end resets to the start and starts the wait again.
                    if (newShift > MaxShift)
                    {
                        Shift = MinShift;
                        _waitTimeLeft = _waitTime;
                    }
                    else Shift = newShift;
                }
            }
        }

        #endregion

        #region Helpers

        private bool NeedScrolling
        {
            // Compares the single text width with the whole label width, fade borders included.
            get { return _textWidth > TotalWidth; }
        }

        private bool IsScrolling
        {
            get { return Text != _realText; }
        }

        private bool NeedFade
        {
            // Write-only: sets the shader's _NeedFade to 1 or 0.
            set { TextMaterial.SetFloat("_NeedFade", value ? 1f : 0f); }
        }
        #endregion
    }
}
