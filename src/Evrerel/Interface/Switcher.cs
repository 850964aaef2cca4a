/*
 * Toggle control that holds an on/off state, shows the matching child button and slides both
 * buttons across a track using an animated value. Clicks and fast horizontal swipes change the
 * state through UserSetOn, which notifies OnStateChanged only when the state really changes, while
 * SetOn changes it without any notice. Update advances the animation, and OnLayout reads its
 * current value to place the buttons.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
    public class Switcher : Button
    {
        public delegate void OnSwitcherDelegate(Switcher who, bool on);

        public OnSwitcherDelegate OnSwitcherClick;
        public OnSwitcherDelegate OnSwitcherDown;
        public OnSwitcherDelegate OnStateChanged;

        private bool On;
        [SerializeField]
        Button offButton;
        [SerializeField]
        Button onButton;
        Sprite9 normalState;

        AnimatedFloat switcherAnimation = new AnimatedFloat();

		public override void Awake()
		{
			base.Awake();

            // Serialized references take priority, and the named children are only a fallback.
            if (offButton == null)
            {
                Transform offButtonT = transform.Find("off");
                if (offButtonT != null)
                    offButton = offButtonT.GetComponent<Button>();
            }

            if (onButton == null)
            {
                Transform onButtonT = transform.Find("on");
                if (onButtonT != null)
                    onButton = onButtonT.GetComponent<Button>();
            }

            normalState = normal.gameObject.GetComponent<Sprite9>();

            OnButtonClick = _ =>
            {
                UserSetOn(!On, true);
            };
            mouseControl = true;
		}

        public override void OnBegin(Vector2 pos)
        {
            base.OnBegin(pos);
            // Both buttons get the pressed look, whichever one is visible.
            if (offButton != null)
                offButton.SetPressed(true);

            if (onButton != null)
                onButton.SetPressed(true);

            if (OnSwitcherDown != null)
                OnSwitcherDown(this, On);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            if (offButton != null)
                offButton.SetPressed(false);

            if (onButton != null)
                onButton.SetPressed(false);

            // Reports On as it stands after base.OnEnd has run.
            if (OnSwitcherClick != null)
                OnSwitcherClick(this, On);
        }

        public bool GetOn()
        {
            return On;
        }

        public void UserSetOn(bool val, bool animated)
        {
            var wasOn = On;
            SetOn(val, animated);
            if (On != wasOn && OnStateChanged != null)
				OnStateChanged(this, On);
        }

        public void SetOn(bool val, bool animated)
        {
            On = val;

            if (offButton != null)
                offButton.SetActive(!val);
            if (onButton != null)
                onButton.SetActive(val);

            var toByte = val ? 1.0f : 0.0f;

			switcherAnimation.StartAnimation(toByte, switcherAnimation.target, Curve.NonLinear, animated ? 0.25f : 0.0f);
        }

        public override bool IsScrollable()
        {
            return true;
        }

        public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            // deltaPos.x / deltaTime is a horizontal speed; above 10 in either direction, the
            // direction sets the state. 2 over 0.1 gives 20 and turns the switch on, while -2 over
            // 0.1 gives -20 and turns it off. A zero deltaTime is skipped so nothing divides by
            // it.
            if (deltaTime != 0 && Mathf.Abs(deltaPos.x / deltaTime) > 10.0f)
            {
                UserSetOn(deltaPos.x / deltaTime > 10.0f, true);
            }
        }

        public override void OnLayout()
        {
            base.OnLayout();
            var width = normalState.get_size(true).x;
            // idlentX centres the sprite's width within the control, in design units.
            var idlentX = (size.x / PixelScale - width) / 2;

            // Each button moves from the left end at Current 0 to the right end at 1. With width
            // 60 and a button 30 wide, Current 0.5 offsets it by 15 before WholePixel.
            if (offButton != null)
                offButton.BorderMin.x = idlentX + WholePixel(switcherAnimation.Current * (width - offButton.get_expected_size(this, true).x));
            if (onButton != null)
                onButton.BorderMin.x = idlentX + WholePixel(switcherAnimation.Current * (width - onButton.get_expected_size(this, true).x));
        }

        private void Update()
        {
            // The animation only advances while it is processing.
            if (!switcherAnimation.Processing)
                return;

            switcherAnimation.Update(Time.deltaTime);
        }
    }
}
