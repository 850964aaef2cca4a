/*
 * Screen that shows a SearchList for a SearchTab. A searchable tab gets an edit bar with a search
 * field and the tab bar; any other tab gets a navigation bar with a title, a back button and a
 * wait wheel. Awake finds the child controls by name, and Start wires their events. Assigning Tab
 * moves the Loaded subscription to the new tab, starts loading, switches the bars and resets the
 * list. Text changes and back presses go out through events, and the list's bottom inset follows
 * the tab bar height plus the safe zone, recomputed when the orientation changes.
 */
using System.Collections.Generic;
using System;
using Evrerel.Metrics;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Immutable pair of a search item and its integer priority value.
    /// </summary>
    public struct SearchPriority
    {
        public readonly SearchItem SearchItem;
        public readonly int Value;
        
        public SearchPriority(SearchItem searchItem, int value)
        {
            SearchItem = searchItem;
            Value = value;
        }
    }
    
    public class SearchTabView : Control
    {
        private Control _editBar;
        private EditText _editText;
        private Control _navigationBar;
        private SpriteText _title;
        private SearchList _list;
        [SerializeField]
        private Control _tabBar;
        [SerializeField]
        private SafeZoneControl _tabBarSafeZoneControl;
        private SimpleWaitWheel _wheel;

        private Button _editBackButton;
        private Button _navigationBackButton;

        public event Action OnBackButton;
        public event Action<EditText, string> OnSearchTextChanged;

        public SearchList List
        {
            get { return _list; }
        }

        public override void Awake()
        {
            // The List child is required. The navigation, tab and edit bars are optional and stay
            // null when absent, which the rest of the class checks.
            _list = transform.Find("List").GetComponent<SearchList>();

            var navigationBar = transform.Find("NavigationBar");
            if (navigationBar != null)
            {
                _navigationBar = navigationBar.GetComponent<Control>();
            }
            // A tab bar not set in the inspector is looked for first among the children, then
            // among the siblings under the parent.
            if (_tabBar == null)
            {
                var tabBar = transform.Find("TabBar");
                if (tabBar == null)
                {
                    tabBar = transform.parent.Find("TabBar");
                }
                if (tabBar != null)
                {
                    _tabBar = tabBar.GetComponent<Control>();
                }
            }

            
            var editBar = transform.Find("EditBar");
            if (editBar != null)
            {
                _editBar = editBar.GetComponent<Control>();
            }
        }

        /// <summary>
        /// Runs after every Awake, so the bars found there exist. The edit bar must contain
        /// SearchBar/EditField and BackButton, and the navigation bar must contain BackButton. Both
        /// back buttons share HandleBackButton.
        /// </summary>
        private void Start()
        {
            if (_editBar != null)
            {
                _editText = _editBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
                _editText.OnTextChanged += HandleEditTextChanged;

                _editBackButton = _editBar.transform.Find("BackButton").GetComponent<Button>();
                _editBackButton.OnButtonClick += HandleBackButton;
            }
            if (_navigationBar != null)
            {
                var wheel = _navigationBar.transform.Find("NavigationWaitWheel");
                if (wheel != null)
                {
                    _wheel = wheel.GetComponent<SimpleWaitWheel>();
                    _wheel.SetActive(false);
                }

                _navigationBackButton = _navigationBar.transform.Find("BackButton").GetComponent<Button>();
                _navigationBackButton.OnButtonClick += HandleBackButton;
            } 
            Orientation.Instance.OrientationChanged += OrientationChanged;
        }

        private void OnDestroy()
        {
            // The singleton is touched only while it still exists.
            if (Orientation.HasInstance)
            {
                Orientation.Instance.OrientationChanged -= OrientationChanged;
            }
        }

        private void Update()
        {
            if (_wheel != null)
            {
                // The wheel is shown only for a tab that is not searchable and is still loading.
                _wheel.SetActive(!Tab.IsSearchable && !Tab.HasLoaded);
            }
            
        }

        public string SearchText
        {
            // Requires the edit bar, since _editText is set only when the edit bar exists.
            get { return _editText.GetText(); }
        }

        public bool IsEditable
        {
            set
            {
                if (_editText != null)
                {
                    // The field is made visible only if it is also active.
                    _editText.SetVisibility(value && _editText.isActiveAndEnabled);
                }
            }
        }

        public SearchTab Tab
        {
            get { return _list.Tab; }
            set
            {
                // Assigning the same tab does nothing. The old tab is unsubscribed first so that
                // its Loaded no longer resets this list. Load is called after subscribing, so its
                // completion reaches OnTabUpdated.
                if (Tab != value)
                {
                    if (Tab != null)
                    {
                        Tab.Loaded -= OnTabUpdated;
                    }
                    _list.Tab = value;
                    Tab.Loaded += OnTabUpdated;
                    Tab.Load();

                    if (_navigationBar != null)
                    {
                        _navigationBar.SetActive(!Tab.IsSearchable);
                    }
                    if (_tabBar != null)
                    {
                        _tabBar.SetActive(Tab.IsSearchable);
                    }

                    if (_list != null)
                    {
                        // A bottom inset is reserved only for a searchable tab that has a tab bar.
                        UpdateListMaxInset(Tab.IsSearchable && _tabBar != null);
                    }

                    if (Title != null)
                    {
                        Title.Text = Localization.Localize(Tab.Title);
                    }
                    if (_editBar != null)
                    {
                        _editBar.SetActive(Tab.IsSearchable);
                    }
                    
                    ResetContent();
                }
            }
        }

        public ISearchProvider SearchProvider
        {
            get { return _list.searchProvider; }
            set { _list.searchProvider = value; }
        }

        public float Shift
        {
            // Shifts the view horizontally by moving both borders by the same amount, keeping its
            // width.
            set
            {
                BorderMin.x = value;
                BorderMax.x = -value;
            }
        }

        public void ResetContent()
        {
            // Empties the list, scrolls back to the first item, and lays the view out again within
            // its parent.
            _list.ResetContent();
            _list.ScrollToItem(0, 0, false);
            Layout(get_parent());
        }

        private SpriteText Title
        {
            get
            {
                // Looked up lazily once and cached; it stays null without a navigation bar.
                if (_navigationBar != null && _title == null)
                {
                    _title = _navigationBar.transform.Find("Title").GetComponent<SpriteText>();
                }
                return _title;
            }
        }

        public void UpdateListMaxInset(bool enabled)
        {
            if (_list == null)
            {
                return;
            }
            if (_tabBarSafeZoneControl != null)
            {
                // The inset is the safe-zone control's height if there is one, otherwise the tab
                // bar's height, plus the bottom safe-zone inset converted from pixels. Example: a
                // tab bar height of 50 and a 68-pixel safe zone at PixelScale 2 give an inset of
                // 84.
                _list.maxInset = enabled ? _tabBarSafeZoneControl.DesignSize.y : 0f;
            }
            else
            {
                _list.maxInset = enabled && _tabBar != null ? _tabBar.DesignSize.y : 0f;
            }
            _list.maxInset += SafeZones.GetInterfaceSafeZoneInsets().bottom / _list.PixelScale;
        }

        private void HandleBackButton(Button sender)
        {
            // Back in the edit bar first clears a non-empty search and stays on this screen; only
            // an empty search or the navigation back button raises OnBackButton.
            if (sender == _editBackButton && !string.IsNullOrEmpty(SearchText))
            {
                _editText.SetText(string.Empty);
                _editText.SetVisibility(false);
                _editText.SetVisibility(true);
            }
            else if (OnBackButton != null)
            {
                OnBackButton();
            }
        }

        private void HandleEditTextChanged(EditText who, string text)
        {
            if (OnSearchTextChanged != null)
            {
                OnSearchTextChanged(who, text);
            }
        }

        private void OnTabUpdated()
        {
            // Once a tab finishes loading, the list is rebuilt and laid out again.
            _list.ResetContent();
            Layout(get_parent());
        }

        private void OrientationChanged()
        {
            UpdateListMaxInset(Tab.IsSearchable && _tabBar != null);
        }
    }
}
