/*
 * Clickable FAQ list entry that shows a question and, when one is given, an answer below it, built
 * as rich text. Init creates the list item, wires its click to ask the controller to scroll to the
 * target row, and fills the text from BuildText. Update keeps the wrap width matched to the panel
 * and rebuilds the text whenever the "MainInterface" style color changes. Space measures the
 * wrapped text so the layout gets the real height.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class FAQItem : IMenuItem
    {
        protected string _name;
        protected string _question;
        protected string _answer;
        protected int _targetRow;

        /// <summary>
        /// _color is the style color and _color2 is the same color at half alpha. Both hold the
        /// default Color until the first Update, so the text built in Init uses that default until
        /// Update sees a different style color and rebuilds.
        /// </summary>
        protected Color _color;
        protected Color _color2;

        protected SpriteText _spriteText;

        protected ListItem _control;

        public FAQItem(string name, string question, string answer, int targetRow)
        {
            _name = name;
            _question = question;
            _answer = answer;
            _targetRow = targetRow;
        }

        #region IMenuItem implementation

        public virtual void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItemSimple", parent, true);
            if (string.IsNullOrEmpty(_answer))
            {
                // The target row is sent to the controller as a string parameter of the
                // "ScrollToRow" action.
                _control.OnButtonClick = (sender) => { controller.PerformAction("ScrollToRow", _targetRow.ToString()); };
            } else {
                _control.OnButtonClick = (sender) => { controller.PerformAction("ScrollToRow", _targetRow.ToString()); };
            }

            _control.SetActive(false);

            _spriteText = _control.GetChild<SpriteText>("Text");
            _spriteText.BaseCharacterSize = 15f;
            _spriteText.Text = BuildText();
            _spriteText.multiline = true;
            _spriteText.HasVerticalLimit = false;
            // The wrap width is the panel width minus the text border on both sides.
            _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
        }

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Close()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
            _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);

            var col = (Color)Styles.Instance.ColorByKey("MainInterface");
            if (col != _color)
            {
                _color = col;
                _color2 = col;
                _color2.a = 0.5f;

                _spriteText.Text = BuildText();
            }
        }

        public virtual float Space
        {
            get
            {
                _spriteText.SetExpectedWidth(Panel.PanelWidth - 2 * _spriteText.BorderMin.x);
                // The width is set before measuring so the height reflects the current wrapping;
                // 20 units of padding are added to it.
                return 20 + _spriteText.DesignSize.y;
            }
        }

        /// <summary>
        /// Items created without a name report "Credits".
        /// </summary>
        string IMenuItem.Name => string.IsNullOrEmpty(_name) ? "Credits" : _name;

        Control IMenuItem.Control => _control;

        bool IMenuItem.IsEnabled { set { } }

        #endregion

        protected virtual string BuildText()
        {
            var result = string.Empty;

            // The question uses the full style color when it stands alone, and the half-alpha
            // color when an answer follows it.
            if (string.IsNullOrEmpty(_answer))
                result += (string.IsNullOrEmpty(result) ? string.Empty : " ") + $"<color=#{ColorToHex(_color)}>{_question}</color>";
            else 
                result += (string.IsNullOrEmpty(result) ? string.Empty : " ") + $"<color=#{ColorToHex(_color2)}>{_question}</color>";

            // The answer follows the question after a blank line.
            if (!string.IsNullOrEmpty(_answer))
                result += (string.IsNullOrEmpty(result) ? string.Empty : "\n\n") + _answer;

            return result;
        }

        private const string SYMBOLS = "0123456789abcdef";

        protected string ColorToHex(Color color)
        {
            // Produces RRGGBBAA hex for the <color=#...> rich text tag.
            return FloatToHex(color.r) + FloatToHex(color.g) + FloatToHex(color.b) + FloatToHex(color.a);
        }

        private string FloatToHex(float value)
        {
            // Example: 0.5 * 255 = 127.5, which rounds to 128, giving "8" and "0" = "80"; 1.0
            // gives "ff". A component outside 0 to 1 gives an index outside SYMBOLS and throws.
            var converted = Mathf.RoundToInt(value * 255);

            return SYMBOLS[converted / 16] + SYMBOLS[converted % 16].ToString();
        }
    }
}
