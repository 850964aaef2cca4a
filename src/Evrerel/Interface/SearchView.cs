/*
 * Runs a search panel that shows one SearchTabView and keeps a second one ready beside it, sliding
 * the two past each other when a tab is opened or backed out of. A tab bar holds one check box per
 * provider tab and picks the root tab. Typing text swaps in the provider's search-results tab,
 * with the previous tab stored as its parent, and clearing the text returns to that parent. The
 * sort view follows the current tab's sorting types. SearchProvider must be assigned before Start,
 * because Start and the init helpers read it.
 */
using Evrerel.Metrics;
using Evrerel.MathLib;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public class SearchView : Panel {
		[SerializeField] private SearchTabView _currentTab;
		[SerializeField] private SearchTabView _nextTab;
		[SerializeField] private TabControl _tabBar;
		[SerializeField] private SafeZoneControl _tabBarSafeZoneControl;
		[SerializeField] private ClippingPanel _clippingPanel;
		[SerializeField] private float _animationTime;
		[SerializeField] private SortView _sortView;
		[SerializeField] private SearchList _searchList;
		private Vector2 prevSize;
		private ISearchProvider _searchProvider;
		private Dictionary<CheckBox, SearchTab> _checkBoxToTab;
		/// <summary>
		/// Direction of the latest slide; ChangeState also reads it, so it keeps affecting
		/// editability after the slide ends.
		/// </summary>
		private bool _moveLeft;
		private float _shift;
		private float _lastPanelWidth;
		/// <summary>
		/// One UV rectangle per tab index; CreateCheckBoxes indexes it up to NumTabs - 1.
		/// </summary>
		[SerializeField] private Rect[] _checkBoxRects;
		/// <summary>
		/// -1 while no search is in progress; otherwise the parent's sorting mode saved when the
		/// search began, which is 0 if it was already 0.
		/// </summary>
		private int lastSortTabIndex = -1;
		private AnimatedFloat _shiftAnimation = new AnimatedFloat();
		
		public SearchView () {
		}
		
		public ISearchProvider SearchProvider {
			get {
				return _searchProvider;
			}
			set {
				_searchProvider = value;
				_currentTab.SearchProvider = value;
				_nextTab.SearchProvider = value;
			}
		}
		
		public bool IsSwitchingTabs {
			get {
				return _shiftAnimation.Processing;
			}
		}
		
		public SearchList CurrentList {
			get {
				return _currentTab.List;
			}
		}

		public override void Awake() {
			base.Awake();			
			_checkBoxToTab = new Dictionary<CheckBox, SearchTab>();
			_shiftAnimation.OnFinish = OnShiftFinish;
			Shift = 0;
		}

		/// <summary>
		/// The tab views get the provider and the first tab before CreateCheckBoxes selects tab 0
		/// on _currentTab.
		/// </summary>
		void Start() {
			InitTabView(_currentTab, true);
			InitTabView(_nextTab, false);
			InitSortView(_sortView);
			CreateCheckBoxes();
			_currentTab.OnBackButton += OnBackButtonPressed;
			_nextTab.OnBackButton += OnBackButtonPressed;

			// The shadow prefab path comes from the provider, and the instance is tinted with the
			// style palette like the check boxes.
			var shadow = Instantiate(Resources.Load<GameObject>(SearchProvider.PanelShadowPrefabPath));
			shadow.transform.parent = transform;
			UIUtils.ColorizeRecursively(shadow.transform, Styles.Instance.ColorByKey);

			UpdateSortView(_currentTab.Tab);
			Layout(parent);
		}

		public override void OnDestroy() {
			_currentTab.OnSearchTextChanged -= OnSearchTextChanged;
			_nextTab.OnSearchTextChanged -= OnSearchTextChanged;
			if (_sortView != null) {
				_sortView.OnItemSelected -= SortViewItemSelected;
			}
			base.OnDestroy();
		}

		private void InitTabView(SearchTabView tabView, bool isActive) {
			tabView.SearchProvider = SearchProvider;
			tabView.SetActive(isActive);
			tabView.OnBackButton += OnBackButtonPressed;
			tabView.OnSearchTextChanged += OnSearchTextChanged;
			tabView.Tab = SearchProvider.GetTab(0);
		}

		private void InitSortView(SortView sortView) {
			if (_sortView != null) {
				_sortView.OnItemSelected += SortViewItemSelected;
			}
		}

		private void ScrollToStart() {
			_currentTab.List.ScrollToItem(0, 0, false);
			_nextTab.List.ScrollToItem(0, 0, false);
		}

		/// <summary>
		/// Each box gets an equal share of the tab bar's design width: with a width of 400 and 4
		/// tabs, box i is 100 wide and offset by i * 100. The on and off sprites share the same UV
		/// rect. OnElementSelected is subscribed only after the loop, so selecting box 0 here is
		/// applied by the direct OnSearchTab call, which passes false to skip analytics.
		/// </summary>
		private void CreateCheckBoxes() {
			for (int i = 0; i < SearchProvider.NumTabs; i++) {
				var prefab = Resources.Load<GameObject>("Prefabs/Interface/CheckBox");
				var CBobj = Instantiate(prefab);
				var CB = CBobj.GetComponent<CheckBox>();				
				CB.name = "Check Box " + i;
				var spriteOff = CB.transform.Find("off").GetComponent<Sprite>();
				var rect = _checkBoxRects[i];
				spriteOff.uv_left = rect.xMin;
				spriteOff.uv_top = rect.yMin;
				spriteOff.uv_width = rect.width;
				spriteOff.uv_height = rect.height;
				spriteOff.UpdateMesh();
				var spriteOn = CB.transform.Find("on").GetComponent<Sprite>();
				spriteOn.uv_left = rect.xMin;
				spriteOn.uv_top = rect.yMin;
				spriteOn.uv_width = rect.width;
				spriteOn.uv_height = rect.height;
				spriteOn.UpdateMesh();
				CB.transform.localPosition = new Vector3(0, 0, _tabBar.transform.position.z);
				CB.Anchor[0] = Control.anchor.RATIO;
				CB.DesignSize.x = _tabBar.DesignSize.x / SearchProvider.NumTabs;
				CB.BorderMin.x = i * CB.DesignSize.x;
				if (_tabBarSafeZoneControl != null) {
					CB.transform.parent = _tabBarSafeZoneControl.transform;
					CB.gameObject.SetLayerRecursively(_tabBar.gameObject.layer);
					_tabBar.AddElement(CB, false);
				} else {
					_tabBar.AddElement(CB, true);
				}
				UIUtils.ColorizeRecursively(CB.transform, Styles.Instance.ColorByKey);
				_checkBoxToTab[CB] = SearchProvider.GetTab(i);
				if (i == 0) {					
					_tabBar.SelectElement(CB);
					OnSearchTab(_tabBar, CB, false);
				}
			}
			_tabBar.OnElementSelected += OnSearchTab;
		}

		/// <summary>
		/// A null sender, or one missing from the map, leaves tab null. The click sound and the
		/// sort view refresh happen only when the tab actually changes, but both lists scroll to
		/// the top on every call.
		/// </summary>
		private void OnSearchTab(TabControl who, CheckBox sender, bool logAnalytics) {
			SearchTab tab = null;
			if (sender != null) {
				_checkBoxToTab.TryGetValue(sender, out tab);
			}
			if (_currentTab.Tab != tab) {
				Audio.PlayClick();
				UpdateSortView(tab);
			}
			_currentTab.Tab = tab;
			if (logAnalytics) {
				Analytics.LogEvent("Tab", "Click", tab.Title, false);
			}
			ScrollToStart();
		}

		/// <summary>
		/// This two-argument form is the tab bar event handler, and it always logs analytics.
		/// </summary>
		private void OnSearchTab(TabControl who, CheckBox sender) {
			OnSearchTab(who, sender, true);
		}
		
		private void OnSearchTextChanged(EditText who, string text) {
			// Text changes are ignored while the panel isn't opened.
			if (!IsOpened) {
				return;
			} if (text.Length == 0) {
				var parent = _currentTab.Tab.Parent;
				if (parent != null) {
					_currentTab.Tab = parent;
					SortViewSetActive(!(parent.SortingTypes == null));

					if (lastSortTabIndex != 0) {
						parent.currentSortingMode = lastSortTabIndex;
						UpdateSortView(parent);
						parent.Reset();
					}
					lastSortTabIndex = -1;
					ShowTab(true);
				}
			} else {
				// The parent is set only when entering search, so later keystrokes don't make the
				// results tab its own parent.
				var searchResults = SearchProvider.SearchResults;
				searchResults.SearchText = text;
				var tab = _currentTab.Tab;
				if (tab != searchResults) {
					searchResults.Parent = tab;
					_currentTab.Tab = searchResults;
				}
				ShowTab(false);

				// First keystroke of a search: for example, a parent mode of 2 is saved here, the
				// parent is forced to mode 0, and clearing the text later puts 2 back.
				if (lastSortTabIndex == -1) {
					lastSortTabIndex = 0;
					if (_currentTab.Tab.Parent.currentSortingMode != 0) {
						lastSortTabIndex = _currentTab.Tab.Parent.currentSortingMode;
						_currentTab.Tab.Parent.currentSortingMode = 0;
						UpdateSortView(_currentTab.Tab.Parent);
						_currentTab.Tab.Parent.Reset();
					}

					SortViewSetActive(false);
				}
			}
		}

		/// <summary>
		/// The chosen mode is applied to the current tab, which is then reset and scrolled to the
		/// top.
		/// </summary>
		private void SortViewItemSelected(int infoItem) {
			_currentTab.Tab.currentSortingMode = infoItem;
			_currentTab.Tab.Reset();
			_searchList.ScrollToPos(0, false, true);
		}

		/// <summary>
		/// A root tab closes the panel; any other tab slides back to its parent with moveLeft
		/// false.
		/// </summary>
		public override void OnBackButtonPressed() {
			if (IsClosing) {
				return;
			}
			Audio.PlayClick();
			if (_currentTab.Tab.IsRoot) {
				Close();
			} else {
				OpenTab(_currentTab.Tab.Parent, false);
			}
		}
		
		/// <summary>
		/// The outgoing view can't be edited during the slide; the incoming one is editable only
		/// for searchable tabs.
		/// </summary>
		public void OpenTab(SearchTab tab, bool moveLeft) {
			_currentTab.IsEditable = false;
			StartAnimation(moveLeft);
			_nextTab.SetActive(true);
			_nextTab.Tab = tab;
			_nextTab.IsEditable = tab.IsSearchable;
		}

		public void SortViewSetActive(bool isActive) {
			if (_sortView == null) {
				return;
			} if (_sortView.isActiveAndEnabled == isActive) {
				return;
			}

			_sortView.SetActive(isActive);
			_searchList.BorderMax.y = isActive ? 64 : 32;
			if (_clippingPanel != null) {
				_clippingPanel.BorderMax.y = isActive ? 64 : 32;
			}
		}

		public void UpdateSortView(SearchTab tab) {
			if (_sortView == null) {
				return;
			}

			if (tab.SortingTypes != null) {
				SortViewSetActive(true);
				_sortView.Apply(tab.SortingTypes, tab.currentSortingMode);
			} else {
				SortViewSetActive(false);
			}
		}
		
		private void StartAnimation(bool moveLeft) {
			_moveLeft = moveLeft;
			_shiftAnimation.StartAnimation(1.0f, 0.0f, Evrerel.MathLib.Curve.Linear, _animationTime);
			// Resets the offsets right away so both views sit at their start positions before the
			// first animated frame.
			Shift = 0.0f;
		}
		
		/// <summary>
		/// Swaps the fields and the GameObject names, so each name follows its role. The off-screen
		/// view is then hidden and Shift 0 leaves the new current view at offset 0.
		/// </summary>
		private void OnShiftFinish() {
			var temp = _currentTab;
			_currentTab = _nextTab;
			_nextTab = temp;
			var tempname = _currentTab.name;
			_currentTab.name = _nextTab.name;
			_nextTab.name = tempname;
			_nextTab.SetActive(false);
			Shift = 0.0f;
		}
		
		/// <summary>
		/// Lerps both views' offsets by panel width: with a width of 400, moveLeft true and Shift
		/// 0.5, the current view sits at -200 and the next at 200.
		/// </summary>
		private float Shift {
			get {
				return _shift;
			} set {
				_shift = value;
				var width = size.x;
				var shiftLeftTab = Mathf.Lerp(0.0f, _moveLeft ? -width : width, Shift);
				var shiftRightTab = Mathf.Lerp(_moveLeft ? width : -width, 0.0f, Shift);
				_currentTab.Shift = shiftLeftTab;
				_nextTab.Shift = shiftRightTab;
				_lastPanelWidth = width;
			}
		}

		public override void Update() {
			base.Update();
			SearchIndex.Instance.UpdateIndex(100);
			var currentWidth = size.x;
			// The value is applied only while still processing; the final frame is handled by the
			// OnFinish callback.
			if (_shiftAnimation.Processing) {
				var value = _shiftAnimation.Update(Time.deltaTime);
				if (_shiftAnimation.Processing) {
					Shift = value;
				}
			} else if (_lastPanelWidth != currentWidth) {
				Shift = Shift;
			}
			_lastPanelWidth = currentWidth;
			// The tab bar height tracks the safe zone's height plus its BorderMin.y.
			if (_tabBarSafeZoneControl != null) {
				_tabBar.DesignSize.y = _tabBarSafeZoneControl.DesignSize.y + _tabBarSafeZoneControl.BorderMin.y;
			}
		}
		
		public override void WillOpen() {
			base.WillOpen();
			var currentSize = size;
			// Lists scroll to the start only when the size changed since the last open.
			if (prevSize != currentSize) {
				ScrollToStart();
				prevSize = currentSize;
			}
		}
		
		public override void WillClose() {
			base.WillClose();
			ChangeState(false);
		}
		
		public override void DidOpen() {
			base.DidOpen();
			ChangeState(true);
		}
		
		public void ChangeState(bool val) {
			// The current view is editable only when val is true and the last slide didn't move
			// left.
			_currentTab.IsEditable = val && !_moveLeft;
		}

		public void ResetContent() {
			if (CurrentList != null) {
				CurrentList.ResetContent();
			}
			if (_nextTab.List != null) {
				_nextTab.List.ResetContent();
			}
		}
		
		/// <summary>
		/// The tab bar is hidden while searching, and the list inset is updated to match.
		/// </summary>
		private void ShowTab(bool show) {
			_tabBar.SetActive(show);
			_currentTab.UpdateListMaxInset(show);
		}

		public Control GetCurrentListItem(int section, int index) {
			return null;
		}
		
	}
}
