/*
 * Shows speech-recognition status in a Panel. On each layout it asks stateDelegate for the current
 * state and shows that state's localized text. While open, it shows the voice image during Listen
 * or Process and the OK button in other states. A Finishing state closes the alert once, with
 * hasClosed preventing a repeat. Every Close reports the OK button's name to OnAlert.
 * stateDelegate must be set before layout runs, since OnLayout calls it without a check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    public class SpeechRecognitionAlert : Panel
    {
        public enum SpeechAlertState
        {
            Listen,
            Process,
            PermissionError,
            FinalError,
            Error,
            Unavailable,
            Finishing
        }

        Dictionary<SpeechAlertState, string> _texts;

        public delegate SpeechAlertState RecognitionStateDelegate(SpeechRecognitionAlert who);
        public RecognitionStateDelegate stateDelegate;

        public Action<string> OnAlert;

        public SpriteText alertText;

        public Button buttonOk = null;
        public SpriteText buttonOkCaption = null;

        public Control boxControl;
        public Control voiceImage;

        protected float _appearanceProgress = 0f;
        protected bool awakeComplete = false;

        private bool hasClosed = true;

        public override void Awake()
        {
            base.Awake();
            // All seven states have an entry, and Finishing reuses the processing text.
            _texts = new Dictionary<SpeechAlertState, string>()
            {
                {SpeechAlertState.Listen,Localization.Localize("SPEECH_RECOGNITION_LISTENING")},
                {SpeechAlertState.Process,Localization.Localize("SPEECH_RECOGNITION_PROCESSING")},
                {SpeechAlertState.PermissionError,Localization.Localize("SPEECH_RECOGNITION_PERMISSION_ERROR")},
                {SpeechAlertState.FinalError,Localization.Localize("SPEECH_RECOGNITION_FINALERROR")},
                {SpeechAlertState.Error, Localization.Localize("SPEECH_RECOGNITION_ERROR")},
                {SpeechAlertState.Unavailable, Localization.Localize("SPEECH_RECOGNITION_UNAVAILABLE")},
                {SpeechAlertState.Finishing, Localization.Localize("SPEECH_RECOGNITION_PROCESSING")},
            };

            // The OK button and voice image are hidden together only when a button is assigned;
            // OnLayout later toggles both, the button only when one is assigned.
            if (null != buttonOk)
            {
                buttonOk.OnButtonClick = button =>
                {
                    Close();
                };
                buttonOk.SetActive(false);
                voiceImage.SetActive(false);
            }
            awakeComplete = true;
        }

        public override void WillOpen()
        {
            base.WillOpen();
            hasClosed = false;
            Layout(parent);
        }

        /// <summary>
        /// Reached from the OK button and from the Finishing state. A set OnAlert reads
        /// buttonOk.name, so a listener needs buttonOk assigned.
        /// </summary>
        public override void Close()
        {
            if (OnAlert != null)
            {
                OnAlert(buttonOk.name);
            }

            base.Close();
        }

        public string Text
        {
            get { return alertText == null ? null : alertText.Text; }
            set
            {
                if (alertText != null)
                    alertText.Text = value;
            }
        }

        public string OkTitle
        {
            get { return buttonOkCaption == null ? null : buttonOkCaption.Text; }
            set
            {
                if (buttonOkCaption != null)
                {
                    buttonOkCaption.Text = value;
                    float textWidth = EvenSize(WholePixel(buttonOkCaption.GetTextWidth(buttonOkCaption.Text)));
                    // Splits the width left in the box equally between the button's two borders,
                    // floored. Example: design width 200, a caption 60 wide and caption borders of
                    // 10 each give 60 on each side.
                    buttonOk.BorderMin.x = buttonOk.BorderMax.x = Mathf.Floor((boxControl.DesignSize.x - (textWidth + buttonOkCaption.BorderMin.x + buttonOkCaption.BorderMax.x)) * 0.5f);
                }
            }
        }

        bool stateIsActive(SpeechAlertState state)
        {
            return state == SpeechAlertState.Listen || state == SpeechAlertState.Process;
        }

        public override void OnLayout()
        {
            SpeechAlertState state = stateDelegate(this);
            if (_texts.ContainsKey(state))
                Text = _texts[stateDelegate(this)];

            // hasClosed is set before Close, so later layouts in Finishing neither close again nor
            // toggle the button and image.
            if (state == SpeechAlertState.Finishing && !hasClosed)
            {
                hasClosed = true;
                Close();
            }

            if (!hasClosed)
            {
                if (null != buttonOk)
                    buttonOk.SetActive(!stateIsActive(state));
                voiceImage.SetActive(stateIsActive(state));
            }

            base.OnLayout();
        }

        public override bool NeedRedraw(float animationState)
        {
            // Returns true for any animation state.
            return true;
        }

        public override void UpdateAppearanceProgress(float animationState)
        {
            _appearanceProgress = animationState;
        }
    }
}
