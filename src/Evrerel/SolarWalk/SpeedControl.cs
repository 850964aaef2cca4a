using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Control for changing speed of time, as a vertical bar with two buttons for moving time forwards and backwards,
    /// and a central button for pausing/resuming time.
    /// </summary>
    public class SpeedControl : Slider
    {
        // ---

        const double DEFAULT_MAX_SPEED = 1.7014117331926443E+38;

        // ---

        /// <summary>
        /// The button for speeding up time.
        /// </summary>
        public Button upperButton;

        /// <summary>
        /// The button for slowing down time.
        /// </summary>
        public Button lowerButton;

        /// <summary>
        /// The button for pausing/resuming time.
        /// </summary>
        public Button pauseButton;

        /// <summary>
        /// The control containing the regular icon for speeding up time.
        /// </summary>
        public Control upperButtonIcon;

        /// <summary>
        /// The control containing the regular icon for slowing down time.
        /// </summary>
        public Control lowerButtonIcon;

        /// <summary>
        /// The control containing the regular icon for pausing/resuming time.
        /// </summary>
        public Control pauseButtonIcon;

        /// <summary>
        /// The control containing the pressed icon for speeding up time.
        /// </summary>
        public Control upperTrack;

        /// <summary>
        /// The control containing the pressed icon for slowing down time.
        /// </summary>
        public Control lowerTrack;

        /// <summary>
        /// The control containing the pressed icon for pausing/resuming time.
        /// </summary>
        public Control playIcon;

        // ---

        /// <summary>
        /// Slider zero (equal to pause button center coordinate).
        /// </summary>
        public float SliderZero = 0.4f;

        /// <summary>
        /// Length of one slider step, slider is snapping to step coordinates, so that it could be only Stop() * Step(n).
        /// </summary>
        public float SliderStep = 0.1f;

        /// <summary>
        /// Event that should be fired when optimal speed is selected.
        /// </summary>
        public System.Action OnOptimalSpeedSelected;

        /// <summary>
        /// Optimal progress of the simulation.
        /// </summary>
        public System.Func<float> GetOptimalProgress;

        // ---

        AnimatedFloat alphaAnimation = new AnimatedFloat();
        /// <summary>
        /// Animates Progress toward a target; while it runs, Update overwrites Progress every
        /// frame, so a drag during the animation is replaced by the animated value.
        /// </summary>
        AnimatedFloat progressAnimation = new AnimatedFloat();

        /// <summary>
        /// True only between an OnBegin that was allowed to start a drag and the matching OnEnd;
        /// OnMove ignores movement while it is false.
        /// </summary>
        bool canMove = false;

        /// <summary>
        /// Falls back to the pause position when no provider is set. The result is treated as a
        /// signed progress and converted with positionByProgress before being compared with
        /// Progress.
        /// </summary>
        float OptimalProgress
        {
            get
            {
                if (GetOptimalProgress != null) return GetOptimalProgress();
                else return SliderZero;
            }
        }

        /// <summary>
        /// Gets or sets the progress of the slider with the respect to the sign of the value.
        /// </summary>
        /// <value>The progress with sign.</value>
        public double ProgressWithSign
        {
            get { return progressByPosition(Progress); }
            set { Progress = (float)positionByProgress(value); }
        }

        /// <summary>
        /// Half of the slider height left over after SliderZero and the upper track. The pause
        /// button gap reaches this far on each side of SliderZero. Example: SliderZero 0.4 and
        /// PositiveSize 0.4 give a radius of 0.1.
        /// </summary>
        float ButtonRadius
        {
            // Upper and lower tracks are both measured against this radius, so changing SliderZero
            // moves both borders of the dead zone.
            get { return 0.5f * (1.0f - SliderZero - PositiveSize); }
        }

        /// <summary>
        /// Start of positive portion of the slider (equal to Stop() + ButtonRadius();)
        /// </summary>
        public float PositiveZero
        {
            get
            {
                return SliderZero + ButtonRadius;
            }
        }

        /// <summary>
        /// End of positive portion of the slider (equal to PositiveZero, PositiveMaxSpeed - stop coordinate, and ForwardZero - button radius).
        /// </summary>
        public float PositiveOne
        {
            get
            {
                return PositiveZero + PositiveSize;
            }
        }

        /// <summary>
        /// Size of PositiveMaxSpeed - PositiveZero coordinates portion of the slider, relative to the entire slider height.
        /// </summary>
        public float PositiveSize
        {
            get
            {
                // The height is zero before the first layout. Returning 0 here avoids dividing by
                // zero in the ratio below.
                if(size.y == 0)
                {
                    return 0;
                }
                else
                {
                    return upperTrack.GetSize().y / GetSize().y;
                }
            }
        }

        /// <summary>
        /// Start of negative portion of the slider (equal to SliderZero, NegativeMaxSpeed - pause coordinate, and BackwardZero).
        /// </summary>
        public float NegativeZero
        {
            get
            {
                return SliderZero - ButtonRadius;
            }
        }

        /// <summary>
        /// End of negative portion of the slider (equal to NegativeZero - button radius, PositiveMaxSpeed - button radius, and BackwardOne).
        /// </summary>
        public float NegativeOne
        {
            get
            {
                return NegativeZero - NegativeSize;
            }
        }

        /// <summary>
        /// Size of NegativeMaxSpeed - NegativeZero coordinates portion of the slider, relative to the entire slider height.
        /// </summary>
        public float NegativeSize
        {
            get
            {
                if(size.y == 0)
                {
                    return 0;
                }
                else
                {
                    return lowerTrack.GetSize().y / GetSize().y;
                }
            }
        }

        /// <summary>
        /// Maps signed progress in [-1, 1] to a slider position in [0, 1]. Positive values run from
        /// PositiveZero upward and negative values from NegativeZero downward. Zero maps to
        /// SliderZero, the centre of the pause gap. With SliderZero 0.4, radius 0.1 and
        /// PositiveSize 0.4, a progress of 0.5 gives 0.5 + 0.4 * 0.5 = 0.7.
        /// </summary>
        double positionByProgress(double progress)
        {
            // Values at or beyond ±1 snap to the slider ends rather than to PositiveOne or
            // NegativeOne, so the two ends can differ from the track ends.
            if (progress >= 1) return 1;
            if (progress <= -1) return 0;
            if (progress > 0) return PositiveZero + PositiveSize * progress;
            if (progress < 0) return NegativeZero + NegativeSize * progress;
            else return SliderZero;
        }

        /// <summary>
        /// Inverse of positionByProgress. Any position inside the pause gap
        /// (NegativeZero..PositiveZero) reads as 0, so the whole gap means paused. A zero
        /// PositiveSize or NegativeSize is only reached outside the gap, where the clamps above
        /// return ±1 first.
        /// </summary>
        double progressByPosition(double position)
        {
            if (position >= PositiveOne) return 1;
            if (position <= NegativeOne) return -1;
            if (position > PositiveZero) return (position - PositiveZero) / PositiveSize;
            if (position < NegativeZero) return (position - NegativeZero) / NegativeSize;
            else return 0;
        }

        public void SetProgressWithAnimation(float progress)
        {
            // The duration grows with the square root of the distance: a full 0→1 jump takes 0.25
            // s and a 0.25 jump takes 0.125 s.
            progressAnimation.StartAnimation(progress, Progress, Curve.Linear, 0.25f * Mathf.Sqrt(Mathf.Abs(progress - Progress)));
        }

        public void Show(bool animated)
        {
            SetActive(true);
            // Clears any pending deactivation from an earlier Hide. Otherwise a Hide that finishes
            // after this Show would switch the control off again.
            alphaAnimation.OnFinish = null;
            // The duration is scaled by the remaining alpha, so showing from half-visible takes
            // 0.5·√0.5 ≈ 0.35 s instead of 0.5 s.
            alphaAnimation.StartAnimation(1.0f, alpha, Curve.Linear, 0.5f * Mathf.Sqrt(1.0f - alpha));
        }

        public void Hide(bool animated)
        {
            // The control is deactivated only once the fade reaches zero, so the fade stays
            // visible. Show removes this callback.
            alphaAnimation.OnFinish = delegate () { SetActive(false); };
            alphaAnimation.StartAnimation(0.0f, alpha, Curve.Linear, 0.5f * Mathf.Sqrt(alpha));
        }

        public override void Awake()
        {
            base.Awake();

            upperButton.OnButtonClick = OnButtonClick;
            lowerButton.OnButtonClick = OnButtonClick;
            pauseButton.OnButtonClick = OnButtonClick;

            // Raises the movement tolerance so a small finger drift still counts as a click rather
            // than cancelling it.
            upperButton.MoveSensitivity = 10;
            lowerButton.MoveSensitivity = 10;
            pauseButton.MoveSensitivity = 10;
        }

        /// <summary>
        /// Next multiple of SliderStep strictly above Progress. A step closer than 0.1 step-units
        /// is skipped, so a value just under a step mark still advances a full step. Example with
        /// step 0.1: Progress 0.395 gives 3.95 → step 4, which is only 0.05 away, so the result is
        /// 0.5.
        /// </summary>
        float nextProgress()
        {
            float new_progress = Progress / SliderStep;
            float nextStep = Mathf.Floor(new_progress) + 1;
            return ((nextStep) > new_progress + 0.1f ? nextStep : (nextStep + 1)) * SliderStep;
        }

        /// <summary>
        /// Mirror of nextProgress going downward, with the same 0.1 step-unit skip.
        /// </summary>
        float prevProgress()
        {
            float new_progress = Progress / SliderStep;
            float prevStep = Mathf.Ceil(new_progress) - 1;
            return ((prevStep) < new_progress - 0.1f ? prevStep : (prevStep - 1)) * SliderStep;
        }

        /// <summary>
        /// Write-only. Fades the slider track artwork in or out instantly, without touching the
        /// buttons.
        /// </summary>
        bool IsSliderVisible
        {
            set
            {
                float alpha = value ? 1.0f : 0.0f;
                normal.alpha = alpha;
                pressed.alpha = alpha;
            }
        }

        /// <summary>
        /// An icon alpha below 0.5 means the thumb currently sits over that button (see
        /// CheckIntersection). In that state a tap jumps to the optimal position instead of
        /// stepping.
        /// </summary>
        void OnButtonClick(Button who)
        {
            Audio.PlayClick();

            // What to do after button click
            // "Progress" is a good variable to edit and check later
            float progress = this.Progress;
            float OptimalPosition = (float) positionByProgress(OptimalProgress);

            if (who == upperButton)
            {
                if (upperButtonIcon.alpha < 0.5f) {
                    progress = OptimalPosition;
                    IsSliderVisible = true;
                }
                else
                {
                    // The track artwork is hidden once the top end is reached.
                    progress = Mathf.Clamp01(nextProgress());
                    IsSliderVisible = (progress != 1);
                }
            }
            else if (who == lowerButton)
            {
                if (lowerButtonIcon.alpha < 0.5f)
                {
                    progress = OptimalPosition;
                    IsSliderVisible = true;
                }
                else
                {
                    progress = Mathf.Clamp01(prevProgress());
                    IsSliderVisible = (progress != 0);
                }
            }
            else if (who == pauseButton)
            { 
                if (pauseButtonIcon.alpha < 0.5f)
                {
                    progress = OptimalPosition;
                    IsSliderVisible = true;
                }
                else
                {
                    // Pausing snaps to SliderZero exactly, which progressByPosition reads as 0.
                    progress = Mathf.Clamp01(SliderZero);
                    IsSliderVisible = false;
                }
            }

            // Optimal progress - time to grant achievement for tapping OptimalSpeed
            if (progress == OptimalPosition && OnOptimalSpeedSelected != null)
            {
                OnOptimalSpeedSelected();
            }

            // Additional scenarios
            Progress = progress;
            // Unlike Update, this call does not check OnChanged for null, so a listener must be
            // assigned before any button is clicked.
            OnChanged(this, Progress, false);
        }

        /// <summary>
        /// Tests whether the thumb position lies over the given button's area. Up is beyond the
        /// upper track and down is below the lower track. Pause is the gap between the two tracks.
        /// </summary>
        bool IsIntersectedCircle(float sliderPos, Button button)
        {
            if (button == upperButton)
            {
                return sliderPos > GetUpperY(upperTrack);
            }
            else if (button == lowerButton)
            {
                return sliderPos < GetLowerY(lowerTrack);
            }
            else
            {
                // The pause button counts as hit only strictly between the tracks; the exact
                // borders count as neither.
                return (sliderPos < GetLowerY(upperTrack) && sliderPos > GetUpperY(lowerTrack));
            }
        }

        public void Stop()
        {
            Progress = Mathf.Clamp01(SliderZero);
            IsSliderVisible = false;
            OnChanged(this, Progress, false);
        }

        /// <summary>
        /// Used only to decide if a touch that starts on a button may drag the thumb. The touch
        /// must start on the button the thumb currently covers.
        /// </summary>
        bool IsIntersectedRect(float sliderPos, Button button)
        {
            float buttonPos = button.GetPosition().y;
            float buttonHalfHeight = button.GetSize().y / 2.0f;
            return (sliderPos > buttonPos - buttonHalfHeight && sliderPos < buttonPos + buttonHalfHeight);
        }

        bool CheckIntersection(float sliderPos, Button button, Control icon)
        {
            bool i = IsIntersectedCircle(sliderPos, button);
            // Fades the button's normal icon out over 0.25 s while the thumb covers it, and back
            // in afterwards.
            MathEx.go_to(ref icon.alpha, (i ? 0 : 1), Time.deltaTime / 0.25f);
            return i;
        }

        // Update is called once per frame
        void Update()
        {
            if (alphaAnimation.Processing)
            {
                alpha = alphaAnimation.Update(Time.deltaTime);
            }

            if (progressAnimation.Processing)
            {
                Progress = progressAnimation.Update(Time.deltaTime);

                if (OnChanged != null)
                {
                    OnChanged(this, Progress, false);
                }
            }

            float sliderPos = GetY(this, Progress);
            // Short-circuit evaluation stops at the first button hit. Icons of buttons after it
            // are not faded back that frame until the thumb leaves the earlier one.
            bool d = CheckIntersection(sliderPos, upperButton, upperButtonIcon) ||
                CheckIntersection(sliderPos, lowerButton, lowerButtonIcon) ||
                CheckIntersection(sliderPos, pauseButton, pauseButtonIcon);

            MathEx.go_to(ref playIcon.alpha, (d ? 1 : 0), Time.deltaTime / 0.25f);
            // While the thumb is on a button, the track fades opposite to the play icon. If it was
            // already hidden (alpha 0), it stays hidden so that IsSliderVisible = false sticks.
            normal.alpha = (d ? (normal.alpha != 0 ? 1.0f - playIcon.alpha : 0.0f) : 1.0f);
            pressed.alpha = normal.alpha;

            // Moving track down for thumb's size:
            playIcon.BorderMin.y = normal.BorderMin.y;
        }

        public override void OnLayout()
        {
            base.OnLayout();

            // Centres the pause button on SliderZero using its design height, so the button stays
            // at the pause point whatever the slider height.
            pauseButton.BorderMin.y = SliderZero * GetSize(true).y - pauseButton.DesignSize.y / 2.0f;

            // The track border offsets are measured from the SliderZero line, so both tracks
            // follow any change to SliderZero.
            upperTrack.BorderMin.y =    SliderZero * GetSize(true).y + upperTrack.BorderMax.y;
            lowerTrack.BorderMax.y =    (1.0f - SliderZero) * GetSize(true).y + lowerTrack.BorderMin.y;
        }

        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            if (canMove)
            {
                base.OnMove(pos, deltaPos);
            }
        }

        Button HitButton(Vector2 pos)
        {
            if (upperButton.HitTest(pos))
            {
                return upperButton;
            }
            else if (lowerButton.HitTest(pos))
            {
                return lowerButton;
            }
            else if (pauseButton.HitTest(pos))
            {
                return pauseButton;
            }

            return null;
        }

        public override void OnBegin(Vector2 pos)
        {
            canMove = true;

            // A touch on a button starts a drag only if the thumb is already on that button.
            // Otherwise the touch is left for the button's click.
            Button hit = HitButton(pos);
            if (hit != null)
            {
                float sliderPos = GetY(this, Progress);
                if (!IsIntersectedRect(sliderPos, hit))
                {
                    canMove = false;
                }
            }

            if (canMove)
            {
                base.OnBegin(pos);
            }
        }

        public override void OnEnd()
        {
            canMove = false;

            // On release the thumb snaps to the top end, the bottom end or the pause point when
            // dropped over that button. Elsewhere it stays where it was dropped.
            float sliderPos = GetY(this, Progress);
            if (sliderPos > GetUpperY(upperTrack))
            {
                SetProgressWithAnimation(1.0f);
            }
            else if (sliderPos < GetLowerY(lowerTrack))
            {
                SetProgressWithAnimation(0.0f);
            }
            else if (sliderPos < GetLowerY(upperTrack) && sliderPos > GetUpperY(lowerTrack))
            {
                SetProgressWithAnimation(SliderZero);
            }
        }

        /// <summary>
        /// Maps a normalised coordinate t in [0, 1] to a y position along the control. t 0.5 is the
        /// control's centre, 0 its lower edge and 1 its upper edge.
        /// </summary>
        float GetY(Control control, float t)
        {
            return control.GetPosition().y + (t - 0.5f) * control.GetSize().y;
        }

        float GetUpperY(Control control)
        {
            return GetY(control, 1.0f);
        }

        float GetLowerY(Control control)
        {
            return GetY(control, 0.0f);
        }
    }
}
