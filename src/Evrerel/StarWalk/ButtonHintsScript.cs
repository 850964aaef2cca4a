/*
 * Shows one localized hint at a time beside an on-screen button, cycling through hint types by
 * priority and persisting per-type enable flags and show counts in PlayerPrefs. Awake fills
 * per-type arrays indexed by the Type enum and loads the saved state. SetCanBeShown and the hint's
 * OnHide callback start the ShowNext coroutine, which picks the highest-priority eligible hint,
 * demotes it and displays it. A hint is eligible only when it is enabled for the session
 * (canBeShown), enabled persistently (states) and has been shown fewer than maxHintShowTimes
 * times.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class ButtonHintsScript : Control
    {
        public static readonly float secBetweenHints = 10f;
        public static readonly int maxHintShowTimes = 3;

        public ButtonHint buttonHint;
        public Sprite9 buttonBackground;
        public Button buttonCollider;

        /// <summary>
        /// The amount added to every margin in SetHintPosition.
        /// </summary>
        int backgroundBorder = 16;

        bool[] canBeShown;

        Position[] hintPositions;
        int[] priorities;

        string[] texts;
        int[] shownTimes;
        /// <summary>
        /// The hint on screen, or null; while it is set, ShowNext shows nothing else.
        /// </summary>
        Type? shown;
        /// <summary>
        /// True from the moment a ShowNext is started until it resumes after the frame, so repeated
        /// triggers within one frame start only one coroutine.
        /// </summary>
        bool mustShowNext;
        float lastShowedTime;

        /// <summary>
        /// Persistent per-type enable flags, indexed by (int)Type and saved under the enum names.
        /// </summary>
        public bool[] states { get; private set; }

        public enum Position
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            MiddleRight
        }

        public enum Type
        {
            TimeMachineHint,
            StarSpoterHint,
            ExactTimeHint,
            ARHint,
            VoiceSearchHint,
            TimeSpinnerHint
        }


        public override void Awake()
        {
            base.Awake();
            if (buttonBackground != null)
            {
                buttonBackground.BorderMin = -Vector2.one * backgroundBorder;
                buttonBackground.BorderMax = -Vector2.one * backgroundBorder;
            }

            // Every array is sized by the number of Type values, so (int)Type indexes each of them
            // directly.
            int count = Enum.GetNames(typeof(Type)).Length;
            canBeShown = new bool[count];
            states = new bool[count];
            hintPositions = new Position[count];
            texts = new string[count];
            shownTimes = new int[count];
            priorities = new int[count];
            // Higher priority shows first. Each type starts at int.MaxValue minus its enum value:
            // StarSpoterHint gets MaxValue-1 and VoiceSearchHint gets MaxValue-4, while
            // TimeMachineHint and TimeSpinnerHint both get MaxValue.
            int pr = int.MaxValue;
            hintPositions[(int)Type.VoiceSearchHint] = Position.BottomLeft;
            texts[(int)Type.VoiceSearchHint] = Device.IsTouchPressureSupported ? Localization.Localize("SPEECH_RECOGNITION_BUTTON_INSTRUCTIONS_3D") : Localization.Localize("SPEECH_RECOGNITION_BUTTON_INSTRUCTIONS");
            priorities[(int)Type.VoiceSearchHint] = pr - (int)Type.VoiceSearchHint;

            hintPositions[(int)Type.TimeMachineHint] = Position.TopRight;
            texts[(int)Type.TimeMachineHint] = Localization.Localize("TIME_MACHINE_BUTTON_INSTRUCTIONS");
            priorities[(int)Type.TimeMachineHint] = pr;

            hintPositions[(int)Type.StarSpoterHint] = Position.TopLeft;
            texts[(int)Type.StarSpoterHint] = Localization.Localize("STAR_SPOTTER_BUTTON_INSTRUCTIONS");
            priorities[(int)Type.StarSpoterHint] = pr - (int)Type.StarSpoterHint;

            hintPositions[(int)Type.ARHint] = Position.TopRight;
            texts[(int)Type.ARHint] = Localization.Localize("AR_BUTTON_INSTRUCTIONS");
            priorities[(int)Type.ARHint] = pr - (int)Type.ARHint;

            hintPositions[(int)Type.ExactTimeHint] = Position.TopRight;
            texts[(int)Type.ExactTimeHint] = Device.IsTouchPressureSupported ? Localization.Localize("EXACT_TIME_INSTRUCTIONS_3D") : Localization.Localize("EXACT_TIME_INSTRUCTIONS");
            priorities[(int)Type.ExactTimeHint] = pr - (int)Type.ExactTimeHint;

            hintPositions[(int)Type.TimeSpinnerHint] = Position.MiddleRight;
            texts[(int)Type.TimeSpinnerHint] = Localization.Localize("TIME_SPINNER_INSTRUCTIONS");
            priorities[(int)Type.TimeSpinnerHint] = pr;

            buttonHint.OnHide += OnButtonHide;
            buttonCollider.OnButtonClick += OnButtonClick;
            // Starts hidden; IsAnyCanBeShown treats an alpha of zero as meaning no hint is on
            // screen.
            buttonHint.SetAlpha(0f, true);
            Load();
        }

        void OnDestroy()
        {
            if (buttonHint != null)
            {
                buttonHint.OnHide -= OnButtonHide;
                buttonCollider.OnButtonClick -= OnButtonClick;
            }
        }

        public string[] SaveKeys
        {
            get { return Enum.GetNames(typeof(Type)); }
        }

        /// <summary>
        /// True only when no hint is visible, no ShowNext is pending, at least secBetweenHints
        /// seconds have passed since lastShowedTime, and some type passes the eligibility test.
        /// </summary>
        bool IsAnyCanBeShown
        {
            get
            {
                return Math.Abs(buttonHint.alpha - 0f) < float.Epsilon &&
                !mustShowNext &&
                secBetweenHints - (Time.realtimeSinceStartup - lastShowedTime) <= 0f 
                && Enumerable.Range(0, canBeShown.Length).Any(i => canBeShown[i] && states[i] && shownTimes[i] < maxHintShowTimes);
            }
        }

        public void Load()
        {
            var keys = SaveKeys;
            for (var i = 0; i < keys.Length; i++)
            {
                // Enum.GetNames returns the names in value order, so index i matches (int)Type.
                // For example, "ARHint" holds the flag and "ARHintShownTimes" the count; an
                // unsaved flag defaults to enabled and an unsaved count to 0.
                states[i] = PlayerPrefsEx.GetBool(keys[i], true);
                shownTimes[i] = PlayerPrefs.GetInt(keys[i] + "ShownTimes", 0);
            }
        }

        public void Save()
        {
            var keys = SaveKeys;

            for (var i = 0; i < states.Length; i++)
            {
                PlayerPrefsEx.SetBool(keys[i], states[i]);
                PlayerPrefs.SetInt(keys[i] + "ShownTimes", shownTimes[i]);
            }
        }

        /// <summary>
        /// show sets the session flag. With permanent set, the flag is also written to states and
        /// saved, but only when the stored value changes. Hiding the type currently on screen fades
        /// it out at once; any other call tries to start the next hint.
        /// </summary>
        public void SetCanBeShown(Type type, bool show, bool permanent = false)
        {
            canBeShown[(int)type] = show;

            if (permanent && states[(int)type] != show)
            {
                states[(int)type] = show;
                Save();
            }

            if (!show && shown == type)
            {
                buttonHint.SetAlpha(0f, false);
                shown = null;
            }
            else
            {
                if (IsAnyCanBeShown)
                {
                    StartCoroutine(ShowNext());
                    // Setting this after StartCoroutine still happens before the coroutine checks
                    // it, because ShowNext runs only up to its first yield before control returns
                    // here.
                    mustShowNext = true;
                }
            }
        }

        /// <summary>
        /// Turns off every type persistently; the session flags and any hint already on screen are
        /// left as they are.
        /// </summary>
        public void DisableAll()
        {
            foreach (var type in Enum.GetValues(typeof(Type)).Cast<Type>())
                states[(int)type] = false;

            Save();
        }

        IEnumerator ShowNext(float seconds = 0f)
        {
            if (seconds > 0f)
                yield return new WaitForSecondsRealtime(seconds);

            yield return new WaitForEndOfFrame();
            mustShowNext = false;
            if (shown != null)
                yield break;

            var allowed = Enumerable.Range(0, canBeShown.Length).Where(i => canBeShown[i] && states[i] && shownTimes[i] < maxHintShowTimes && priorities[i] > 0).ToArray();

            if (allowed.Length == 0)
                yield break;

            // OrderBy keeps the original order among equal keys, so among equal priorities the
            // higher enum value comes last and wins. With both TimeMachineHint and TimeSpinnerHint
            // eligible at MaxValue, TimeSpinnerHint shows first.
            shown = (Type)allowed.OrderBy(i => priorities[i]).Last();
            // Moves the shown type behind every other positive priority: if MaxValue-4 is the
            // lowest, the shown type becomes MaxValue-5, so eligible types take turns. A priority
            // of 0 stays excluded by the filter above.
            priorities[(int)shown.Value] = priorities.Where(i => i > 0).Min() - 1;
            shownTimes[(int)shown.Value]++;
            Save();

            lastShowedTime = Time.realtimeSinceStartup;

            SetHintPosition(hintPositions[(int)shown.Value]);
            buttonHint.SetExpectedWidth(130f);
            buttonHint.Text = texts[(int)shown.Value];
            // The text is laid out at an expected width of 130 first, and then the design width is
            // set to the measured text width.
            buttonHint.DesignSize.x = buttonHint.RealTextWidth;
            buttonHint.SetAlpha(1f, false);
        }

        /// <summary>
        /// The pause before the next hint is measured from the moment the hint finished hiding.
        /// </summary>
        void OnButtonHide()
        {
            lastShowedTime = Time.realtimeSinceStartup;
            if (IsAnyCanBeShown)
            {
                StartCoroutine(ShowNext());
                mustShowNext = true;
            }
        }

        void OnButtonClick(Button who)
        {
            if (shown != null)
            {
                // A priority of 0 fails the priorities[i] > 0 filter in ShowNext, so the clicked
                // hint is not chosen again this session; priorities are never saved.
                priorities[(int)shown.Value] = 0;
                SetCanBeShown(shown.Value, false);
            }
        }

        /// <summary>
        /// Anchors the hint to the chosen side and sets the margin from that side; Anchor[0] goes
        /// with the x margin and Anchor[1] with the y margin. The background gets a negative scale
        /// on x for left positions and on y for bottom ones.
        /// </summary>
        void SetHintPosition(Position pos)
        {
            const float VERT_BORDER = 36;
            const float HORIZ_BORDER = 36;
            switch (pos)
            {
                case Position.BottomLeft:
                    buttonHint.BorderMin.y = VERT_BORDER + backgroundBorder;
                    buttonHint.BorderMin.x = HORIZ_BORDER + backgroundBorder;
                    buttonHint.Anchor[0] = anchor.MIN_SIDE;
                    buttonHint.Anchor[1] = anchor.MIN_SIDE;
                    buttonHint.SetHorizontalAlignment(SpriteText.HorizontalAlignment.Left);
                    buttonBackground.transform.localScale = new Vector3(-1f, -1f, 1f);
                    break;
                case Position.BottomRight:
                    buttonHint.BorderMin.y = VERT_BORDER + backgroundBorder;
                    buttonHint.BorderMax.x = HORIZ_BORDER + backgroundBorder;
                    buttonHint.Anchor[0] = anchor.MAX_SIDE;
                    buttonHint.Anchor[1] = anchor.MIN_SIDE;
                    buttonHint.SetHorizontalAlignment(SpriteText.HorizontalAlignment.Right);
                    buttonBackground.transform.localScale = new Vector3(1f, -1f, 1f);
                    break;
                case Position.TopLeft:
                    buttonHint.BorderMax.y = VERT_BORDER + backgroundBorder;
                    buttonHint.BorderMin.x = HORIZ_BORDER + backgroundBorder;
                    buttonHint.Anchor[0] = anchor.MIN_SIDE;
                    buttonHint.Anchor[1] = anchor.MAX_SIDE;
                    buttonHint.SetHorizontalAlignment(SpriteText.HorizontalAlignment.Left);
                    buttonBackground.transform.localScale = new Vector3(-1f, 1f, 1f);
                    break;
                case Position.TopRight:
                    buttonHint.BorderMax.y = VERT_BORDER + backgroundBorder;
                    buttonHint.BorderMax.x = HORIZ_BORDER + backgroundBorder;
                    buttonHint.Anchor[0] = anchor.MAX_SIDE;
                    buttonHint.Anchor[1] = anchor.MAX_SIDE;
                    buttonHint.SetHorizontalAlignment(SpriteText.HorizontalAlignment.Right);
                    buttonBackground.transform.localScale = new Vector3(1f, 1f, 1f);
                    break;
                case Position.MiddleRight:
                    // With the default border of 16, this gives BorderMax.y = 49 + 45.5 + 16 =
                    // 110.5 and BorderMax.x = 14 + 16 = 30.
                    buttonHint.BorderMax.y = 49 + 45.5f + backgroundBorder;
                    buttonHint.BorderMax.x = 14 + backgroundBorder;
                    buttonHint.Anchor[0] = anchor.MAX_SIDE;
                    buttonHint.Anchor[1] = anchor.CENTER;
                    buttonHint.SetHorizontalAlignment(SpriteText.HorizontalAlignment.Right);
                    buttonBackground.transform.localScale = new Vector3(1f, 1f, 1f);
                    break;
            }
        }
    }
}
