/*
 * Two-handle slider over a 0 to 1 range. Pointer input picks whichever bound is nearer, moves it
 * and reports the new Progress, and layout places the handles and a track between them. OnBegin,
 * OnMove and OnEnd share _lastNearest to remember which bound a drag is moving. Input and layout
 * both use the same axis index, 0 for horizontal and 1 for vertical. NormalizedCoord turns pointer
 * pixels into a 0 to 1 value, and OnLayout turns Progress back into design units by dividing by
 * PixelScale.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class RangeSlider : Control
    {
        public delegate void OnSliderDelegate(RangeSlider who, FloatRange progress, bool moving);
        public delegate void OnSlideEndDelegate(RangeSlider who);
        enum Bounds
        {
            Low,
            High
        }
        public bool horizontal = true;
        public FloatRange Progress = FloatRange.CreateFromBounds(0.25f, 0.75f);
        public OnSliderDelegate OnChanged;
        public OnSlideEndDelegate OnSlideEnd;
        protected Control normalLow;
        protected Control pressedLow;
        protected Control normalHigh;
        protected Control pressedHigh;
        Control track;


        public RangeSlider() { }

        public override void Awake()
        {
            base.Awake();

            var a = horizontal ? 0 : 1;

            // The normalLow and normalHigh children are required. The pressed variants and the
            // track are optional and stay null when absent. Anchoring to MIN_SIDE on the slide
            // axis lets OnLayout place the handles by setting BorderMin.
            normalLow = transform.Find("normalLow").GetComponent<Control>();
            normalLow.gameObject.SetActive(true);
            normalLow.Anchor[a] = anchor.MIN_SIDE;

            Transform pressedLowT = transform.Find("pressedLow");
            if (pressedLowT != null)
                pressedLow = pressedLowT.GetComponent<Control>();

            if (pressedLow != null)
            {
                pressedLow.gameObject.SetActive(false);
                pressedLow.Anchor[a] = anchor.MIN_SIDE;
            }

            normalHigh = transform.Find("normalHigh").GetComponent<Control>();
            normalHigh.gameObject.SetActive(true);
            normalHigh.Anchor[a] = anchor.MIN_SIDE; ;

            Transform pressedHighT = transform.Find("pressedHigh");
            if (pressedHighT != null)
                pressedHigh = pressedHighT.GetComponent<Control>();

            if (pressedHigh != null)
            {
                pressedHigh.gameObject.SetActive(false);
                pressedHigh.Anchor[a] = anchor.MIN_SIDE; ;
            }

            Transform trackT = transform.Find("track");
            if (trackT != null)
                track = trackT.GetComponent<Control>();

            mouseControl = true;
        }

        // store what are we changing while slide
        Bounds? _lastNearest;

        /// <summary>
        /// Starts a drag by picking the nearer bound, swapping its idle visual for the pressed one
        /// and jumping that bound to the pointer; OnChanged reports moving as false here.
        /// </summary>
        public override void OnBegin(Vector2 pos)
        {
            _lastNearest = CalcNearest(pos);
            if (!_lastNearest.HasValue) return;

            switch (_lastNearest)
            {
                case Bounds.Low:
                    SetActiveIfNeeded(normalLow, false);
                    SetActiveIfNeeded(pressedLow, true);
                    break;
                case Bounds.High:
                    SetActiveIfNeeded(normalHigh, false);
                    SetActiveIfNeeded(pressedHigh, true);
                    break;
            }

            SetProgressByPos(pos, _lastNearest.Value);

            if (OnChanged != null)
                OnChanged(this, Progress, false);
        }

        void SetProgressByPos(Vector2 pos, Bounds boundToSet)
        {
            var value = NormalizedCoord(pos);
            if (!value.HasValue) return;

            if (boundToSet == Bounds.Low)
            {
                Progress = FloatRange.CreateFromBounds(value.Value, Progress.High);
            }
            else if (boundToSet == Bounds.High)
            {
                Progress = FloatRange.CreateFromBounds(Progress.Low, value.Value);
            }
        }

        /// <summary>
        /// OnChanged fires before OnSlideEnd, so listeners see the final Progress before the end
        /// notice.
        /// </summary>
        public override void OnEnd()
        {
            _lastNearest = null;

            SetActiveIfNeeded(normalLow, true);
            SetActiveIfNeeded(pressedLow, false);
            SetActiveIfNeeded(normalHigh, true);
            SetActiveIfNeeded(pressedHigh, false);

            if (OnChanged != null)
                OnChanged(this, Progress, false);

            if (OnSlideEnd != null)
                OnSlideEnd(this);
        }

        /// <summary>
        /// Works out the nearer bound again on every move, so a drag can hand over to the other
        /// handle once the pointer passes the midpoint between Low and High.
        /// </summary>
        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            var nearest = CalcNearest(pos);

            if (!nearest.HasValue)
                return;

            // On a hand-over, the range first collapses onto the bound that was not being dragged,
            // and only then is the new bound set from the pointer.
            if (_lastNearest.HasValue && (_lastNearest != nearest || _lastNearest.HasValue ^ nearest.HasValue))
            {
                switch (_lastNearest)
                {
                    case Bounds.Low:
                        Progress = FloatRange.CreateFromBounds(Progress.High, Progress.High);
                        break;
                    case Bounds.High:
                        Progress = FloatRange.CreateFromBounds(Progress.Low, Progress.Low);
                        break;
                }
            }

            _lastNearest = nearest;

            // Leaves exactly one handle in its pressed look.
            switch (_lastNearest)
            {
                case Bounds.Low:
                    SetActiveIfNeeded(normalLow, false);
                    SetActiveIfNeeded(pressedLow, true);

                    SetActiveIfNeeded(normalHigh, true);
                    SetActiveIfNeeded(pressedHigh, false);
                    break;
                case Bounds.High:
                    SetActiveIfNeeded(normalHigh, false);
                    SetActiveIfNeeded(pressedHigh, true);

                    SetActiveIfNeeded(normalLow, true);
                    SetActiveIfNeeded(pressedLow, false);
                    break;
            }

            SetProgressByPos(pos, _lastNearest.Value);

            if (OnChanged != null)
                OnChanged(this, Progress, true);
        }

        public override bool IsScrollable()
        {
            return true;
        }

        public override void OnLayout()
        {
            var a = horizontal ? 0 : 1;

            // The handle centre along the axis is Progress times the pixel size, clamped, then
            // divided by PixelScale. With size 300, PixelScale 1.5 and Low 0.2, the centre is 40,
            // and a handle 20 wide gets BorderMin 30.
            Vector2 normalLowC = normalLow.BorderMin + normalLow.DesignSize / 2.0f;
            normalLowC[a] = Mathf.Clamp(Progress.Low * size[a], 0.0f, size[a]) / PixelScale;
            normalLow.BorderMin[a] = normalLowC[a] - normalLow.DesignSize[a] / 2.0f;
            if (pressedLow != null)
                pressedLow.BorderMin[a] = normalLow.BorderMin[a];

            Vector2 normalHighC = normalHigh.BorderMin + normalHigh.DesignSize / 2.0f;
            normalHighC[a] = Mathf.Clamp(Progress.High * size[a], 0.0f, size[a]) / PixelScale;
            normalHigh.BorderMin[a] = normalHighC[a] - normalHigh.DesignSize[a] / 2.0f;
            if (pressedHigh != null)
                pressedHigh.BorderMin[a] = normalHigh.BorderMin[a];

            if (track != null)
            {
                // The track runs from the low handle's centre to the high handle's centre.
                track.BorderMin[a] = normalLowC[a];
                track.DesignSize[a] = normalHighC[a] - normalLowC[a];
            }
        }

        public override bool HitTest(Vector2 pos)
        {
            Vector2 sz = size;
            int a = horizontal ? 0 : 1;
            // Grows the hit area along the axis by one handle length, converted to pixels, so
            // handles that overhang the ends still catch input.
            sz[a] += normalLow.DesignSize[a] * PixelScale;
            return InRect(position, sz, pos);
        }

        Bounds? CalcNearest(Vector2 pos)
        {
            var val = NormalizedCoord(pos);

            if (!val.HasValue)
                return null;

            // Ties go to Low. With Low 0.25 and High 0.75, a value of 0.5 picks Low and 0.6 picks
            // High.
            if (val <= (Progress.Low + Progress.High) * 0.5f)
                return Bounds.Low;

            return Bounds.High;
        }

        float? NormalizedCoord(Vector2 pos)
        {
            // Treats position as the control's centre measured from the screen centre, so the
            // result is the pointer's offset from the control's min corner. With screen width 800,
            // position.x 0 and size.x 200, pos.x 450 gives 150, which normalizes to 0.75.
            Vector2 figureSpace = pos - new Vector2(Screen.width, Screen.height) / 2.0f - (position - size / 2.0f);

            var a = horizontal ? 0 : 1;
            // A zero size yields null, which makes the input handlers return early.
            if (size[a] > 0.0f)
                return Mathf.Clamp01(figureSpace[a] / size[a]);
            else
                return null;
        }

        /// <summary>
        /// Accepts null for the optional visuals and skips SetActive when the state already
        /// matches.
        /// </summary>
        static void SetActiveIfNeeded(Control c, bool value)
        {
            if (c != null && c.gameObject.activeSelf != value)
                c.gameObject.SetActive(value);
        }
    }
}
