/*
 * A store button whose caption is kept fitted to the width of its parent, with clicks forwarded to
 * subscribers and colour tags that can be given or stripped of a suffix. SetCaption measures the
 * text, caps it to the parent's width minus the caption's borders and borderX on each side, and
 * stores the character size and parent width it used. Update compares those stored values with the
 * current ones every frame and refits the caption only when either has changed. Clicks go through
 * OnClick, which passes the GameObject's name to Clicked.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreButton : Button
    {
        public SpriteText Caption;

        SpriteBase _background;
        SpriteBase _iconSprite;

        [SerializeField] float borderX = 0;

        float lastCharacterSize = 0;
        float lastParentWidth = 0;
        float targetWidth;

        public Action<string> Clicked;

        public override void Awake()
        {
            base.Awake();
            // This assignment replaces any handler already set on OnButtonClick, and the click
            // argument is ignored.
            OnButtonClick = (_) => OnClick();
        }

        void Update()
        {
            // Both cached values start at 0, so the first frame with a nonzero parent width or
            // character size fits the caption.
            if (lastCharacterSize != Caption.BaseCharacterSize || lastParentWidth != ParentWidth)
            {
                SetCaption(Caption.Text, true);
            }
        }

        #region API

        public virtual void SetCaption(string newCaption, bool immediately = false)
        {
            // Rich text is turned on only when the caption contains "color". A null caption turns
            // it off.
            Caption.RichText = newCaption != null && newCaption.Contains("color");
            Caption.Text = newCaption;
            float width = Caption.GetTextWidth(Caption.Text);
            // Example: with a parent width of 300, caption borders of 10 and 10 and a borderX of
            // 20, maxWidth is 240. A text 300 wide is then capped to 240.
            float maxWidth = ParentWidth - Caption.BorderMax.x - Caption.BorderMin.x - 2f*borderX;
            targetWidth = Mathf.Min(width, maxWidth);
            Caption.DesignSize.x = EvenSize(WholePixel(targetWidth));
            DesignSize.x = sufficient_size.x;

            // These cached values stop Update from refitting the caption on every frame.
            lastCharacterSize = Caption.BaseCharacterSize;
            lastParentWidth = ParentWidth;
        }

        float ParentWidth
        {
            get
            {
                // This is evaluated twice on each Update, so the parent's expected width is
                // recomputed every frame.
                return parent.get_expected_size(parent.parent, true).x;
            }
        }
        #endregion

        #region events

        void OnClick()
        {
            if (Clicked != null)
                Clicked(name);
        }

        /// <summary>
        /// Each call appends the suffix again, so calling it twice leaves a doubled suffix.
        /// </summary>
        public void AddColorTagSuffix(string suffix)
        {
            Caption.colorTag += suffix;
            normal.GetComponent<Sprite9>().colorTag += suffix;
            pressed.GetComponent<Sprite9>().colorTag += suffix;
        }

        public void RemoveColorTagSuffix(string suffix)
        {
            // Each tag loses one trailing copy of the suffix, and only when it ends with it. Tags
            // without the suffix are left unchanged.
            if (Caption.colorTag.EndsWith(suffix))
            {
                Caption.colorTag = Caption.colorTag.Substring(0, Caption.colorTag.Length - suffix.Length);
            }
            if (normal.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
            {
                normal.GetComponent<Sprite9>().colorTag = normal.GetComponent<Sprite9>().colorTag.Substring(0, normal.GetComponent<Sprite9>().colorTag.Length - suffix.Length);
            }
            if (pressed.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
            {
                pressed.GetComponent<Sprite9>().colorTag = pressed.GetComponent<Sprite9>().colorTag.Substring(0, pressed.GetComponent<Sprite9>().colorTag.Length - suffix.Length);
            }
        }
        #endregion
    }
}
