/*
 * Text with a straight line drawn through it. Setting Text resizes the control to the text's
 * width, then rotates and stretches the child Line sprite so it spans the diagonal of a box that
 * is as wide as the text and 1.2 character sizes high. Example: width 100 and character size 20
 * give a rise of 24, an angle of about 13.5° and a line about 102.8 long. OnLayout passes this
 * control's color to the text and the line.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.Interface
{
    public class CrossedText : Colored
    {
        private SpriteText _text;
        private Sprite _line;
        
        public override void Awake()
        {
            base.Awake();
            _text = this.GetChild<SpriteText>("Text");
            _line = this.GetChild<Sprite>("Line");
        }
        
        public string Text
        {
            get { return _text.Text; }
            set
            {
                // The width must be set first, because the angle and the line length are both
                // derived from it. The text is assigned last, so the getter still returns the old
                // text during the set.
                DesignSize.x = _text.GetTextWidthForCharacterSize(value, _text.BaseCharacterSize);
                var angle = Mathf.Atan(1.2f * _text.BaseCharacterSize / DesignSize.x);
                _line.gameObject.transform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
                _line.DesignSize.x = DesignSize.x / Mathf.Cos(angle);
                _text.Text = value;
            }
        }

        public void SetCharacterSize(float chSize)
        {
            _text.BaseCharacterSize = chSize;
            // Running the setter again recomputes the width and the line for the new character
            // size.
            Text = _text.Text;
        }

        public override void OnLayout()
        {
            StoreUtils.ColorizeIfUpdated(this, _text);
            StoreUtils.ColorizeIfUpdated(this, _line);
        }
    }
}
