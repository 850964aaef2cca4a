/*
 * Turns a button into a two-state toggle. Awake looks up optional child controls named "off" and
 * "on" and starts in the off state. Each click flips the state before the base click handling
 * runs, and only the child matching the state is shown.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class CheckBox : Button
    {
        protected bool On;
        protected Control off;
        protected Control on;
        public override void Awake()
        {
            base.Awake();
            var offControl = transform.Find("off");
            if (offControl != null) {
                off = offControl.GetComponent<Control>();
            }
            var onControl = transform.Find("on");
            if (onControl != null) {
                on = onControl.GetComponent<Control>();
            }
            SetOn(false);
            mouseControl = true;
        }

        public override void OnClick(Vector2 pos)
        {
            // The flip happens before the base call, so whatever the base click handling triggers
            // already sees the new value through GetOn.
            SetOn(!On);
            base.OnClick(pos);
        }

        public bool GetOn()
        {
            return On;
        }

        public virtual void SetOn(bool val)
        {
            On = val;
            if (off != null) {
                off.SetActive(!val);
            }
            if(on != null) {
                on.SetActive(val);
            }
        }
    }
}
