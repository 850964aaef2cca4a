/*
 * Pairs one content control with an optional navigation bar and forwards opening, closing and
 * resetting to the content according to its runtime type. Init reparents the content so it fills
 * the tab, uses the given bar or loads a default title bar prefab, and looks up the bar's search
 * field, title and back button. It then reserves the bar's height in the content's border and
 * moves those pieces into the bar's "SafeZone" child when one exists. Open and Close show or hide
 * the search field and call into WebView, ListControl or NewMenuList content. SetBackAction makes
 * a non-empty search absorb the back press.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Interface.Menu;

namespace Evrerel.Interface.Menu
{
    public class NewMenuTab : Control
    {
        private NavigationBar _bar;
        private Control _barSafeZonesControl;
        private Control _content;

        private SpriteText _text;
        private EditText _editText;
        private Button _backButton;

        public void Init(Control content, NavigationBar bar, bool createDefaultBar = true)
        {
            _content = content;
            _content.name = "Content";
            _content.transform.parent = transform;

            // BOTH_SIDE on both axes makes the content stretch with the tab.
            _content.Anchor[0] = Control.anchor.BOTH_SIDE;
            _content.Anchor[1] = Control.anchor.BOTH_SIDE;

            // An explicit bar takes priority. Without one, createDefaultBar chooses between the
            // default prefab and no bar; with no bar, Title, the back action and the search field
            // do nothing.
            _bar = bar ?? (createDefaultBar ? CreateBar() : null);
            if(_bar != null)
            {
                _bar.transform.parent = transform;

                var searchBar = _bar.GetChild<Control>("SearchBar", false);
                if(searchBar != null)
                {
                    // Any child that is not found leaves its field null, and every later use
                    // checks for that.
                    _editText = searchBar.GetChild<EditText>("EditField", false);
                }

                _text = _bar.GetChild<SpriteText>("Title", false);
                _backButton = _bar.GetChild<Button>("BackButton", false);

                // Reserves the bar's height as the content's border on that side so the content
                // and the bar do not overlap.
                _content.BorderMax[1] = _bar.DesignSize.y;

                _barSafeZonesControl = _bar.GetChild<Control>("SafeZone", false);
                // The search bar, title and back button are moved under the SafeZone child, so
                // their layout follows that child rather than the bar itself.
                if(_barSafeZonesControl != null)
                {
                    if(searchBar != null)
                    {
                        searchBar.transform.parent = _barSafeZonesControl.transform;
                    }

                    if(_text != null)
                    {
                        _text.transform.parent = _barSafeZonesControl.transform;
                    }

                    if(_backButton != null)
                    {
                        _backButton.transform.parent = _barSafeZonesControl.transform;
                    }
                }
            }

            transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        }

        public string Title
        {
            set
            {
                if(_text != null)
                {
                    _text.Text = value;
                }
            }
        }

        public float Shift
        {
            set
            {
                // Both horizontal borders get the same value with opposite signs; for example, 20
                // gives 20 and -20.
                BorderMin.x = value;
                BorderMax.x = -value;
            }
        }

        public void Open()
        {
            SetEditTextVisibility(true);

            var web = _content as WebView;
            if(web != null)
            {
                web.SetVisibility(true);
            }

            var list = _content as ListControl;
            if(list != null)
            {
                // List content is reset before NewMenuList items are opened, so they open on fresh
                // content.
                list.ResetContent();

                var newList = list as NewMenuList;
                if(newList != null)
                {
                    newList.Open();
                }
            }

            if(_editText != null)
            {
                // Any leftover search text is cleared each time the tab opens.
                _editText.SetText(string.Empty);
            }
        }

        /// <summary>
        /// Does the same work as Open for list content, without touching the search field or a
        /// WebView.
        /// </summary>
        public void ResetContent()
        {
            var list = _content as ListControl;
            if(list != null)
                list.ResetContent();
            var newList = _content as NewMenuList;
            if(newList != null)
                newList.Open();
        }

        public void ScrollToRow(int row)
        {
            var list = _content as ListControl;
            // Always scrolls within section 0.
            if(list != null)
                list.ScrollToItem(0, row, true);
        }

        public void Close()
        {
            SetEditTextVisibility(false);

            var list = _content as NewMenuList;
            if(list != null)
                list.Close();
        }

        private void SetEditTextVisibility(bool isVisible)
        {
            if(_editText != null)
            {
                _editText.SetVisibility(isVisible);
            }
        }

        public void SetBackAction(Action action)
        {
            if(_backButton == null)
            {
                return;
            }

            // While the search field has text, a back press only clears it and hides and reshows
            // the field. The given action runs only when the field is empty or missing.
            _backButton.OnButtonClick = btn => {
                if(_editText != null && !string.IsNullOrEmpty(_editText.GetText()))
                {
                    _editText.SetText(string.Empty);
                    _editText.SetVisibility(false);
                    _editText.SetVisibility(true);
                }
                else
                {
                    action.Invoke();
                }
            };
        }

        private NavigationBar CreateBar()
        {
            var result = Utils.CreateComponent<NavigationBar>("Prefabs/Interface/TitleBar");
            // The loaded bar and all of its children are put on the "Navigation" layer.
            result.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Navigation"));
            return result;
        }

    }
}
