/*
 * Control whose Text reads and writes the text of its child SpriteText named "Text", which is
 * looked up once in Awake.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class Bubble : Control
    {
        private SpriteText _text;

        public override void Awake()
        {
            base.Awake();
            _text = this.GetChild<SpriteText>("Text");
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }
}
