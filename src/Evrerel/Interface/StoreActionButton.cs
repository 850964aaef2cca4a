/*
 * Implements a store action button whose label and width change with a purchase or download state.
 * Each state's text is kept in a table. The host view feeds it prices, open text and download
 * progress, and asks for state changes through SetState. A change either applies at once or runs a
 * chain of text and border fades and a width animation, driven from Update. While that chain runs,
 * clicks and progress updates are ignored, and Clicked reports the button's GameObject name to
 * subscribers.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface
{
    public class StoreActionButton : TextButton
    {
        /// <summary>
        /// Invoked with the GameObject name from OnClick, and only when no transition is running.
        /// </summary>
        public System.Action<string> Clicked;

        private StoreActionButtonState _state;
        /// <summary>
        /// Last flag passed to SetProgress; it picks the "Update" rather than the "Install" label
        /// for the paused state at zero progress.
        /// </summary>
        private bool prevInstalled;

        /// <summary>
        /// Transition currently running, or null when idle; IsAnimating is simply a null test on
        /// this field.
        /// </summary>
        private Animator _animator;

        /// <summary>
        /// Label per state. Buy, Download and Wait start empty and are filled later through BuyText
        /// and Progress.
        /// </summary>
        private Dictionary<StoreActionButtonState, string> _texts;

        public override void Awake()
        {
            base.Awake();
            _texts = new Dictionary<StoreActionButtonState, string>
            {
                { StoreActionButtonState.Undefined, string.Empty },
                { StoreActionButtonState.Buy, string.Empty },
                { StoreActionButtonState.Download, string.Empty },
                { StoreActionButtonState.Open, Localization.Localize("Open", "store") },
                { StoreActionButtonState.Pause, Localization.Localize("Pause", "store") },
                { StoreActionButtonState.Wait, string.Empty }
            };
            // Base clicks go through OnClick so they can be dropped while a transition is
            // animating.
            OnButtonClick = (x) => OnClick();
            // Setting State also writes Text, so the button starts out showing the empty Undefined
            // label.
            State = StoreActionButtonState.Undefined;
        }

        private void Update()
        {
            if (IsAnimating)
            {
                // The animator is advanced by hand each frame and released once it has ended; that
                // clears IsAnimating and lets clicks and progress through again.
                _animator.Update(Time.deltaTime);
                if (_animator.HasEnded)
                {
                    _animator = null;
                }
            }
        }

        public StoreActionButtonState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                Text = GetText(State);
            }
        }

        public void SetState(StoreActionButtonState newState, bool immediately)
        {
            // Unity does not call Update on an object that is inactive in the hierarchy, so an
            // animation there would never advance; such buttons switch at once.
            SwitchState(State, newState, immediately || !gameObject.activeInHierarchy);
        }

        public float Progress
        {
            set
            {
                if (!IsAnimating)
                {
                    // For example, 0.37 becomes 37. Download then reads the localized "Pause
                    // (37%)" and Pause reads "Resume (37%)". At 100 they read "Extracting" and
                    // "Extract", and at 0 Pause reads "Install", or "Update" when prevInstalled is
                    // set.
                    var val = Mathf.RoundToInt(value * 100);
                    var prgTxt = string.Format(" ({0}%)", val);
                    SetText(StoreActionButtonState.Download, val == 100 ? Localization.Localize("Extracting", "store") : Localization.Localize("Pause", "store") + prgTxt);
                    SetText(StoreActionButtonState.Pause, val == 0 ? Localization.Localize(prevInstalled ? "Update" : "Install", "store") : val == 100 ? Localization.Localize("Extract", "store") : Localization.Localize("Resume", "store") + prgTxt);
                }
            }
        }

        public void SetProgress(float progress, bool prevInstalled)
        {
            // Stored before Progress runs, because the Progress setter reads it to pick the
            // zero-progress label.
            this.prevInstalled = prevInstalled;
            Progress = progress;
        }

        public string BuyText
        {
            get { return GetText(StoreActionButtonState.Buy); }
            set { SetText(StoreActionButtonState.Buy, value); }
        }

        public string OpenText
        {
            get { return GetText(StoreActionButtonState.Open); }
            set { SetText(StoreActionButtonState.Open, value); }
        }

        private void OnClick()
        {
            if (Clicked != null && !IsAnimating)
            {
                Clicked(name);
            }
        }

        private void SwitchState(StoreActionButtonState fromState, StoreActionButtonState toState, bool immediately)
        {
            // A repeated state is skipped only when idle; during a transition the same target
            // replaces the running animator with a new one.
            if (fromState == toState && !IsAnimating)
            {
                return;
            }

            if (immediately)
            {
                _animator = null;
                State = toState;
                TextAlpha = 1;
                // The Wait state is drawn without a border, and only Buy with a set unlock mode
                // shows the icon.
                BorderAlpha = State == StoreActionButtonState.Wait ? 0 : 1;
                IsIconActive = UnlockMode != UnlockMode.Undefined && State == StoreActionButtonState.Buy;
                Width = GetDesiredWidth(toState);
                return;
            }

            // Steps: text fades out, then the border or width step, then State and icon are
            // swapped while the text is invisible, then the text fades back in.
            _animator =
                Animator.Queue(new[]
                {
                    Animator.Lerp(TextAlpha, 0f, 10f, (x) => TextAlpha = x),
                    GetBorderAnimator(fromState,toState),
                    Animator.Single(
                        () =>
                        {
                            State = toState;
                            IsIconActive = UnlockMode != UnlockMode.Undefined && State == StoreActionButtonState.Buy;
                            TextAlpha = 0;
                        }),
                    Animator.Lerp(0f, 1f, 10f, (x) => TextAlpha = x)
                });
        }


        /// <summary>
        /// Entering Wait fades the border out and keeps the width. Leaving Wait sets the new width
        /// at once and then fades the border in. Any other change animates the width toward the new
        /// state's desired width.
        /// </summary>
        private Animator GetBorderAnimator(StoreActionButtonState fromState, StoreActionButtonState toState)
        {
            if (toState == StoreActionButtonState.Wait)
            {
                return Animator.Lerp(1f, 0f, 10f, (x) => BorderAlpha = x);
            }
            if (fromState == StoreActionButtonState.Wait)
            {
                return Animator.Queue(new[]
                {
                    Animator.Single(() => Width = GetDesiredWidth(toState)),
                    Animator.Lerp(0f, 1f, 10f, (x) => BorderAlpha = x)
                });
            }
            return Animator.Lerp(Width, GetDesiredWidth(toState), 100f, (x) => Width = x);
        }

        private bool HasIconForState(StoreActionButtonState state)
        {
            // Checks whether an icon sprite exists, not whether it is shown now, so the width for
            // a target state can be measured before switching to it.
            return HasIcon && UnlockMode != UnlockMode.Undefined && state == StoreActionButtonState.Buy;
        }

        private string GetText(StoreActionButtonState state)
        {
            return _texts[state];
        }

        private float GetDesiredWidth(StoreActionButtonState state)
        {
            return GetDesiredWidth(GetText(state), HasIconForState(state));
        }

        private void SetText(StoreActionButtonState state, string value)
        {
            _texts[state] = value;
            // Texts for other states are only stored, and appear when the button later switches to
            // that state.
            if (state == State)
            {
                Text = value;
            }
        }

        private bool IsAnimating
        {
            get { return _animator != null; }
        }

    }
}
