/*
 * Menu entry with a five-star rating and a submit button. Init builds the rate prefab, finds star0
 * to star4 under "Stars", turns them all on and routes their clicks to ChangeStarsState. The
 * submit button counts the stars that are on and sends "RateWithValue" with that count, from 0 to
 * 5. Update keeps the submit button width tied to the panel width, and Space drops to 0 when the
 * item is disabled.
 */
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class RateMenuItem : IMenuItem
    {
        private Button buttonSubmit;

        private ListItem _control;

        private string _text;
        private string _textColorTag;

        private string _icon;

        private string _button;

        private string _actionName;
        private string _actionParam;

        public bool _isEnabled = true;

        /// <summary>
        /// Init fills these five slots from children named star0 to star4; if one is missing, Find
        /// returns null and GetComponent throws.
        /// </summary>
        CheckBox[] stars = new CheckBox[5];

        public RateMenuItem(string text, string textColorTag)
        {
            _text = text;
            _textColorTag = textColorTag;
        }

        /// <summary>
        /// Turns on every star up to and including the clicked one and turns off the rest. Clicking
        /// stars[2] keeps stars 0 to 2 on; the flag becomes true only after star 2 is set, so stars
        /// 3 and 4 go off.
        /// </summary>
        void ChangeStarsState(Button who)
        {
            var fl = false;
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].SetOn(!fl);
                fl |= stars[i] == who;
            }
        }

        #region IMenuItem implementation

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Close()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
            if (buttonSubmit != null)
                buttonSubmit.DesignSize.x = Mathf.Min(Panel.PanelWidth - 220, 120);
        }

        void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItemRate", parent, true);

            var starsControl = _control.GetChildRecursively<Control>("Stars");
            buttonSubmit = _control.GetChildRecursively<Button>("ButtonSubmit");
            buttonSubmit.DesignSize.x = Mathf.Min(Panel.PanelWidth - 220, 120);
            buttonSubmit.OnButtonClick = (who) => {
                controller.PlayClick();
                var rating = 0;
                foreach (var star in stars)
                {
                    if (star != null && star.GetOn())
                        rating++;
                }
                controller.PerformAction("RateWithValue", rating.ToString());
            };

            if (_textColorTag != null)
            { 
                _control.TextColorTag = _textColorTag;
            }

            _control.Text = Localization.Localize(_text, MenuUtils.LocalizationTag);
            _control.OnButtonClick = (sender) =>{Click(controller);};
            _control.SetActive(false);

            for (int i = 0; i < 5; i++)
            {
                stars[i] = starsControl.transform.Find("star" + i).GetComponent<CheckBox>();
                // All stars start on, so a submit without touching them sends a rating of 5.
                stars[i].SetOn(true);
                stars[i].OnButtonClick = ChangeStarsState;
            }
        }

        float IMenuItem.Space => _isEnabled ? 80f : 0f;

        string IMenuItem.Name => _text;

        Control IMenuItem.Control => _control;

        bool IMenuItem.IsEnabled { set { _isEnabled = value; } }
        #endregion

        private void Click(IMenuController controller)
        {

        }
    }
}
