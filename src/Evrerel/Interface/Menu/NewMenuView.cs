/*
 * Shows a drill-down menu of tabs inside a panel. Each tab is built on first use from a named
 * entry of a JSON description and kept by name in a dictionary. Opening an entry slides the new
 * tab in from the right, and the back button slides back to the previous tab; one AnimatedFloat,
 * stepped in Update, drives both slides. The stack holds the tabs the user has passed through, and
 * its top is the visible tab; a tab is pushed only when its opening finishes. Init must run before
 * Start, because Start opens the root "MENU" entry using the controller and description that Init
 * stores.
 */
using UnityEngine;
using Evrerel.Interface;
using System.Collections.Generic;
using Evrerel.MathLib;
using System.IO;
using System.Linq;

namespace Evrerel.Interface.Menu
{
	public class NewMenuView : Panel
	{
		[SerializeField]
		private Control _safeZoneControl;

		[SerializeField]
		private ClippingPanel _listClippingPanel;

		private JsonMenuDescription _jsonDescription;

		private AnimatedFloat _shiftAnimation;
		private NewMenuTab _leftTab;
		private NewMenuTab _rightTab;

		private IMenuController _controller;
		private IMenuBuilder _builder;
		
		private Stack<NewMenuTab> _stack = new Stack<NewMenuTab> ();
		private Dictionary<string, NewMenuTab> _tabs = new Dictionary<string, NewMenuTab> ();

		public NewMenuView ()
		{}

		public override void Awake ()
		{
			base.Awake ();

			var panelShadowControl = this.GetChild<Control>("PanelShadow", false);

			if (null != panelShadowControl)
			{
				// Puts the shadow on the edge opposite the panel's horizontal anchor. A panel
				// anchored to the max side gets the shadow on its min side, mirrored by a -1 x
				// scale.
				if (Anchor[0] == anchor.MAX_SIDE)
				{
					panelShadowControl.Anchor[0] = anchor.MIN_SIDE;
					panelShadowControl.BorderMin.x = -12;
					panelShadowControl.BorderMax.x = 0;
					panelShadowControl.transform.localScale = new Vector3 (-1, 1, 1);
				}
				else
				{
					panelShadowControl.Anchor[0] = anchor.MAX_SIDE;
					panelShadowControl.BorderMin.x = 0;
					panelShadowControl.BorderMax.x = -12;
					panelShadowControl.transform.localScale = new Vector3 (1, 1, 1);
				}
			}
		}

		public void Init (IMenuController controller, IMenuBuilder builder, string path=null)
		{
			// With no path, the description is read from menu.json in the streaming assets folder.
			if (path == null)
			{
				path = Path.Combine(Application.streamingAssetsPath, "menu.json");
			}

			_jsonDescription = new JsonMenuDescription(path);
			Init (controller, builder, _jsonDescription, path);
		}

		public void Init (IMenuController controller, IMenuBuilder builder, IMenuDescription description, string path)
		{
			this._controller = controller;
			this._builder = builder;
		}

		public virtual void Start ()
		{
			OpenItem ("MENU", null, true, _controller.UseDefaultRootTitleBar);
		}

		public override void Update ()
		{
			base.Update ();

			if (_shiftAnimation != null && _shiftAnimation.Processing)
			{
				_shiftAnimation.Update (Time.deltaTime);
				Shift = _shiftAnimation.Current;
			}
		}

		/// <summary>
		/// Places both animated tabs from one value measured in widths. At 0 the left tab sits at 0
		/// and the right tab one width to the right; at -1 the left tab is one width off to the
		/// left and the right tab is at 0.
		/// </summary>
		float Shift
		{
			set
			{
				if (_leftTab != null)
				{
					_leftTab.Shift = Width * value;
				}
				if (_rightTab != null)
				{
					_rightTab.Shift = Width * (value + 1);
				}
			}
		}

		float Width
		{
			get
			{
				return get_size (true).x;
			}
		}

		public override void WillOpen ()
		{
			base.WillOpen ();

			var tab = CurrentTab;
			if (tab != null)
			{
				tab.Open ();
			}
		}

		public override void DidClose ()
		{
			var tab = CurrentTab;
			if (tab != null)
			{
				tab.Close ();
			}
			base.DidClose ();
		}

		public override void OnBackButtonPressed ()
		{
			OnBackButton ();
		}

		public void AddChild (string name, Control content, NavigationBar titleBar=null, bool createDefaultBar=true)
		{
			var go = new GameObject (name);
			var tab = go.AddComponent <NewMenuTab> ();
			// Tabs go under the safe-zone control when one is assigned, and under this panel
			// otherwise.
			tab.transform.parent = _safeZoneControl != null ? _safeZoneControl.transform : transform;
			
			tab.Init (content, titleBar, createDefaultBar);
			tab.SetActive (false);
			tab.DesignSize.x = DesignSize.x;
			tab.Anchor[0] = anchor.BOTH_SIDE;
			tab.Anchor[1] = anchor.BOTH_SIDE;
			// A repeated name replaces the dictionary entry, so OpenItem afterwards shows the
			// newest tab for that name.
			_tabs[name] = tab;
			tab.SetBackAction (OnBackButton);

			var list = content as ListControl;
			if (list != null)
			{
				// List content clips to the serialized panel, or to a child named
				// ListClippingPanel when none is assigned.
				list.clippingPanel = _listClippingPanel ?? GetChild <ClippingPanel>("ListClippingPanel", false);
			}
		}

		public void ResetContent ()
		{
			var tab = CurrentTab;
			if (tab != null)
			{
				tab.ResetContent ();
			}
		}

		Control CreateList (string listName, List<System.Object> listSections)
		{
			var go = new GameObject (listName);
			var list = go.AddComponent <NewMenuList> ();
			list.Init (listName, listSections, _controller, _builder);
			list.MouseControl = true;

			return list;
		}

		public void OpenItem (string itemName, string title=null, bool immediately=false, bool createDefaultBar=true)
		{
			// Tabs are created lazily. The name must be a key of the JSON description; otherwise
			// no tab is added and the dictionary lookup below throws KeyNotFoundException.
			if (!_tabs.ContainsKey(itemName))
			{
				// create new content
				foreach(var item in _jsonDescription.DJson)
				{
					if (item.Key == itemName)
					{
						AddChild (item.Key, CreateList(item.Key, item.Value as List<System.Object>), null, createDefaultBar);
						break;
					}
				}
			}

			// The stack is not pushed until EndOpening, so CurrentTab here is still the tab being
			// left.
			_leftTab = CurrentTab;
			if (_leftTab != null)
			{
				_leftTab.Close ();
			}
			_rightTab = _tabs[itemName];
			_rightTab.Title = Localization.Localize (title ?? itemName, MenuUtils.LocalizationTag);

			// The new tab starts one width to the right, then the animation from 0 to -1 slides
			// both tabs left into place.
			_rightTab.Shift = Width;
			_rightTab.SetActive (true);
			_rightTab.Open ();

			// With immediately set, EndOpening runs at once and the new tab is pushed without a
			// slide; Start uses this for the root.
			if (immediately)
			{
				EndOpening ();
			}
			else
			{
				_shiftAnimation = new AnimatedFloat ();
				_shiftAnimation.OnFinish = EndOpening;
				_shiftAnimation.StartAnimation (-1, 0, Curve.NonLinear, 0.25f);
			}
		}

		public void ScrollToRow (int row)
		{
			CurrentTab.ScrollToRow (row);
		}

		void EndOpening ()
		{
			// Hides the tab that slid out and pushes the new one, resetting its shift to 0 so it
			// rests in place even when no animation ran.
			if (_leftTab != null)
			{
				_leftTab.SetActive (false);
				_leftTab = null;
			}

			_stack.Push (_rightTab);
			_rightTab.Shift = 0;
			_rightTab = null;
		}

		void OnBackButton ()
		{
			Audio.PlayClick();

			// The root tab is never popped: with one tab left, the back button closes the whole
			// panel instead.
			if (_stack.Count > 1)
			{
				_rightTab = _stack.Pop ();
				if (_rightTab != null)
				{
					_rightTab.Close ();
				}

				_leftTab = CurrentTab;
				_leftTab.SetActive (true);
				_leftTab.Open ();
				// The returning tab starts one width to the left, and the animation from -1 to 0
				// moves the popped tab off to the right.
				_leftTab.Shift = -Width;

				_shiftAnimation = new AnimatedFloat ();
				// When the slide ends, the popped tab is hidden and both animation references are
				// cleared. The returning tab stays on the stack as the current one.
				_shiftAnimation.OnFinish = () =>
				{
					if (_rightTab != null)
					{
						_rightTab.SetActive (false);
						_rightTab = null;
					}
					_leftTab = null;
				};
				_shiftAnimation.StartAnimation (0, -1, Curve.NonLinear, 0.25f);
			}
			else
			{
				Close ();
			}
		}

		NewMenuTab CurrentTab
		{
			get
			{
				// Null while nothing has been pushed, which the open, close and reset paths check
				// for.
				return _stack.Any () ? _stack.Peek () : null;
			}
		}
	}
}
