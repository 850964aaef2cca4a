/*
 * Embeds a WebView in the menu. Open shows the view according to the enabled flag and loads the
 * page, and Close hides it. When needRequest is set, every URL the view is about to load goes to
 * PerformResultAction(_name, url): the result is returned to the view, and false also queues a
 * reload of the item's own page on the Dispatcher. The page address comes from the controller
 * string _name when needRequest is set, and otherwise from the constructor url.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class WebItem : IMenuItem
	{
		string _url;
		string _name;
		bool _isLocal;
		bool _needRequest;

		Control _control;
		WebView _webView;

		IMenuController _controller;
		bool _isEnabled;

		public WebItem(string url, string name, bool isLocal, bool needRequest)
		{
			_url = url;
			_name = name;
			_isLocal = isLocal;
			_needRequest = needRequest;
		}

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
		{
			_controller = controller;
			_control = builder.CreateWithFullPath<Control>("Prefabs/Interface/WebView", parent, true);
			_webView = _control.GetComponentInChildren<WebView>();
			_webView.Init();
			_webView.SetVisibility(false);
			_webView.SetActive(false);
			_webView.OnUrlLoading = new WebView.OnUrlLoadingDelegate(OnUrlLoading);
			_webView.MouseControl = true;
		}

		bool OnUrlLoading(WebView who, string url)
		{
			if(!_needRequest) 
			{
				// Without needRequest, every URL is answered with true.
				return true;
			}
			try
			{
				bool result = _controller.PerformResultAction(_name, url);
				
				if(!result)
				{
					// The reload is queued on the Dispatcher instead of running inside the loading
					// callback.
					Dispatcher.Add(() => {
						OpenUrl(_url);
					});
				}
				return result;
			}
			catch
			{
				// If PerformResultAction throws, the URL is logged and true is returned.
				Debug.LogError("MenuItem.OnUrlLoading: can't PerformResultAction: " + url);
			}
			return true;
		}

		void IMenuItem.Update(IMenuController controller)
		{

		}

		float IMenuItem.Space
		{
			get
			{
				Control parent = _control.parent;
				// Converts the screen height to design units, then subtracts the parent's vertical
				// borders. For example, 1920 / 2 = 960; with borders of 40 and 20, the result is
				// 900.
				return Screen.height / _control.PixelScale - parent.BorderMax.y - parent.BorderMin.y;
			}
		}

		string IMenuItem.Name
		{
			get {return "Web";}
		}

		Control IMenuItem.Control
		{
			get {return _control;}
		}

		bool IMenuItem.IsEnabled
		{
			set
			{
				_isEnabled = value;
				// Disabling hides the view at once, while enabling shows nothing until the next
				// Open.
				if(!_isEnabled)
					_webView.SetVisibility(_isEnabled);
			}
		}

		void OpenUrl(string url)
		{
			// This local hides the _url field, so a needRequest lookup never changes the stored
			// url.
			string _url = url;
			if(_needRequest)
			{
				_url = _controller.GetString(_name);
			}
			
			try
			{
				if(_isLocal)
				{
					// Local pages are combined with the view's local HTML root using Path.Combine.
					_webView.LoadLocalURL(System.IO.Path.Combine(_webView.LocalHtmlUrl(), _url));
				}
				else
				{
					_webView.LoadURL(_url);
				}
			}
			catch(Exception e)
			{
				Debug.LogError("WebMenuItem: Can't parse url: " + e.Message);
			}
		}

		void IMenuItem.Open()
		{
			_webView.SetVisibility(_isEnabled);
			// A disabled item stays hidden and loads no page.
			if(_isEnabled)
			{
				OpenUrl(_url);
			}
		}

		void IMenuItem.Close()
		{
			_webView.SetVisibility(false);
		}
	}
}
