/*
 * Plain menu row that performs a controller action when clicked. Init keeps the controller and
 * builds the list item with an optional text color tag, an optional icon on the left, localized
 * text and an optional button on the right. Both the row and the button call Click, which calls
 * PlayClick and then sends the stored action name and parameter. Space uses the controller's
 * default item height, or 0 when the item is disabled.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class SimpleMenuItem : IMenuItem
    {
        /// <summary>
        /// Kept for Space; while the item is enabled, reading Space before Init dereferences a null
        /// controller.
        /// </summary>
        private IMenuController _controller;
        protected ListItem _control;

        private string _text;
        private string _textColorTag;
        private string _icon;

        private string _button;
        private string _actionName;
        private string _actionParam;

        public bool _isEnabled = true;

        public SimpleMenuItem(string text, string textColorTag, string icon, string button, string actionName, string actionParam)
        {
            _text = text;
            _textColorTag = textColorTag;
            _icon = icon;
            _button = button;
            _actionName = actionName;
            _actionParam = actionParam;
        }
        #region IMenuItem implementation

        public virtual void Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _controller = controller;
            _control = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent, true);
            if (_textColorTag != null)
            {
                _control.TextColorTag = _textColorTag;
            }

            if (!string.IsNullOrEmpty(_icon))
            {
                _control.Left = builder.CreateWithFullPath<Control>("Prefabs/Interface/Menu/Icons/Icon", null, true);
                // If the icon prefab fails to load, the error is logged with its path and the row
                // keeps the empty icon holder, so the rest of Init still runs.
                try
                {
                    var icon = builder.CreateWithFullPath<Sprite>("Prefabs/Interface/Menu/Icons/" + _icon, null, true);
                    icon.transform.SetParent(_control.Left.transform, false);
                }
                catch (Exception e)
                {
                    Debug.LogError("LOADING ERROR: Prefabs/Interface/Menu/Icons/" + _icon + " exception: " + e.Message);
                }
            }

            _control.Text = Localization.Localize(_text, MenuUtils.LocalizationTag);

            if (!string.IsNullOrEmpty(_button))
            {
                // The button prefab is chosen by name from _button, and its click runs the same
                // action as the row.
                var button = builder.CreateWithFullPath<Button>("Prefabs/Interface/Buttons/" + _button, null, true);
				button.OnButtonClick = (sender) => { Click (controller); };

                _control.Right = button;
            }

            _control.OnButtonClick = (sender) =>{Click(controller);};
            _control.SetActive(false);
        }

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Close()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
        }

        float IMenuItem.Space => _isEnabled ? _controller.DefaultItemHeight : 0f;

        string IMenuItem.Name => _text;

        Control IMenuItem.Control => _control;

        bool IMenuItem.IsEnabled { set { _isEnabled = value; } }
        #endregion

        private void Click(IMenuController controller)
        {
            controller.PlayClick();

            controller.PerformAction(_actionName, _actionParam); 
        }
    }
}
