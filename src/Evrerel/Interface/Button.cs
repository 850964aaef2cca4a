/*
 * Switches a control between a "normal" and a "pressed" child visual as touches begin, end or lose
 * focus, and forwards touch events to delegate fields that other code subscribes to. Awake and
 * SetButtonStates decide which transforms serve as the two visuals and cache any Control on each.
 * OnBegin, OnEnd, OnLoseFocus and SetPressed then toggle both the cached Controls and the
 * GameObjects. Each event is raised only when its delegate has subscribers.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class Button : Control
    {
        public delegate void OnClickDelegate(Button who);
        public delegate void On3DTouchDelegate(Button who, float pressure, float maxPressure);

        /// <summary>
        /// Raised from OnClick; ButtonHintsScript subscribes here to dismiss its current hint.
        /// </summary>
        public OnClickDelegate OnButtonClick;
        public OnClickDelegate OnButtonDown;
        public OnClickDelegate OnButtonUp;
        public On3DTouchDelegate OnButton3DTouch;

        public Transform normal;
        public Transform pressed;
        public Control normalControl;
        public Control pressedControl;

        /// <summary>
        /// Transforms assigned in the inspector take precedence; only missing ones are looked up
        /// among direct children by the names "normal" and "pressed".
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            if (normal == null)
            {
                normal = transform.Find("normal");
            }
            if (pressed == null)
            {
                pressed = transform.Find("pressed");
            }

            // The Control components are cached so later state switches need no component lookup;
            // a visual without one leaves its field as it was.
            if (normal != null)
            {
                normalControl = normal.gameObject.GetComponent<Control>();
            }
            if (pressed != null)
            {
                pressedControl = pressed.gameObject.GetComponent<Control>();
            }

            // Both the Control and its GameObject are switched, so the button starts with normal
            // shown and pressed hidden, whatever state the scene was saved in.
            if (normalControl != null)
            {
                normalControl.SetActive(true);
            }
            if (pressedControl != null)
            {
                pressedControl.SetActive(false);
            }

            if (normal != null)
            {
                normal.gameObject.SetActive(true);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// On touch start, the pressed visual is shown and the normal one hidden before
        /// OnButtonDown is raised, so listeners see the pressed look already applied.
        /// </summary>
        public override void OnBegin(Vector2 pos)
        {
            if (normalControl != null)
            {
                normalControl.SetActive(false);
            }
            if (pressedControl != null)
            {
                pressedControl.SetActive(true);
            }

            if (normal != null)
            {
                normal.gameObject.SetActive(false);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(true);
            }

            if (OnButtonDown != null)
            {
                OnButtonDown(this);
            }
        }

        /// <summary>
        /// Forwards pressure only when it is above 1: a reading of 0.8 is dropped, while 1.5
        /// reaches OnButton3DTouch together with the device maximum.
        /// </summary>
        public override void On3DTouch(Vector2 pos, float pressure, float maxPressure)
        {
            if (OnButton3DTouch != null && pressure > 1f)
            {
                OnButton3DTouch(this, pressure, maxPressure);
            }
        }

        /// <summary>
        /// Restores the normal visual and raises OnButtonUp; OnLoseFocus does the same restore
        /// without raising any event.
        /// </summary>
        public override void OnEnd()
        {
            if (normalControl != null)
            {
                normalControl.SetActive(true);
            }
            if (pressedControl != null)
            {
                pressedControl.SetActive(false);
            }

            if (normal != null)
            {
                normal.gameObject.SetActive(true);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(false);
            }

            if (OnButtonUp != null)
            {
                OnButtonUp(this);
            }
        }

        public override void OnLoseFocus()
        {
            if (normalControl != null)
            {
                normalControl.SetActive(true);
            }
            if (pressedControl != null)
            {
                pressedControl.SetActive(false);
            }

            if (normal != null)
            {
                normal.gameObject.SetActive(true);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Raised separately from OnBegin and OnEnd; the visuals are not touched here.
        /// </summary>
        public override void OnClick(Vector2 pos)
        {
            if (OnButtonClick != null)
            {
                OnButtonClick(this);
            }
        }

        /// <summary>
        /// Sets the look without a touch: SetPressed(true) shows pressed and hides normal. No
        /// delegate is raised.
        /// </summary>
        public void SetPressed(bool pressedState)
        {
            if (normalControl != null)
            {
                normalControl.SetActive(!pressedState);
            }
            if (pressedControl != null)
            {
                pressedControl.SetActive(pressedState);
            }

            if (normal != null)
            {
                normal.gameObject.SetActive(!pressedState);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(pressedState);
            }
        }

        /// <summary>
        /// Replaces the two visuals at runtime, re-caches their Controls and resets to the normal
        /// look, as Awake does.
        /// </summary>
        public void SetButtonStates(Transform extNormal, Transform extPressed)
        {
            normal = extNormal;
            pressed = extPressed;

            if (normal != null)
            {
                normalControl = normal.gameObject.GetComponent<Control>();
            }
            if (pressed != null)
            {
                pressedControl = pressed.gameObject.GetComponent<Control>();
            }

            if (normalControl != null)
            {
                normalControl.SetActive(true);
            }
            if (pressedControl != null)
            {
                pressedControl.SetActive(false);
            }

            if (normal != null)
            {
                normal.gameObject.SetActive(true);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(false);
            }
        }
    }
}
