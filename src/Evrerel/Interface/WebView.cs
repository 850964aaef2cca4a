/*
 * Wraps an Android native web view, created as a Java plugin object, as a layout control. Init
 * runs once per instance: it creates the Java object keyed by the instance ID, applies any
 * rectangle stored earlier, registers a static native callback, and adds the instance to a static
 * list. The native callback uses that list to route a message to the instance with the matching
 * ID, whose OnUrlLoading handler decides the result. OnLayout turns the control's centred position
 * into screen margins through SetRect. LoadHTMLstring writes a temporary file and loads it, and
 * DeleteTMP removes a previously loaded local file when isTMP is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Evrerel.Interface
{
    public class WebView : Control
    {
        public delegate bool OnLoadingMessageDelegate(string webViewId, string url);
        private string webViewId;
        /// <summary>
        /// Forwards JavaScript messages from CallFromJS to OnUrlLoading and discards the handler's
        /// result.
        /// </summary>
        private Action<string> callback;

        public delegate bool OnUrlLoadingDelegate(WebView who, string url);
        /// <summary>
        /// Called when a URL has been given and before it is loaded, return false to stop loading
        /// </summary>
        public OnUrlLoadingDelegate OnUrlLoading;
        /// <summary>
        /// Lets both Start and an explicit caller run Init without creating a second Java object.
        /// </summary>
        private bool initDone = false;
        /// <summary>
        /// The last rectangle in pixels, measured from the screen's top-left. Values set before
        /// Init are applied when Init runs; a width of 0 means none was set.
        /// </summary>
        private int pLeft;
        private int pTop;
        private int pWidth;
        private int pHeight;
        private AndroidJavaObject webView;
        public bool isTMP = false;

        public void Start()
        {
            Init();
        }

        public void Init()
        {
            if (initDone) return;
            initDone = true;

            // The native callback passes this ID back, and OnLoadingMessage uses it to find this
            // instance.
            webViewId = GetInstanceID().ToString();
            Debug.Log("WebView init " + webViewId);

            callback = (msg) =>
            {
                if (OnUrlLoading != null) OnUrlLoading(this, msg);
            };

            webView = new AndroidJavaObject("net.gree.unitywebview.WebViewPlugin");
            webView.Call("Init", webViewId);
            // SetMargins takes distances from the four edges. For example, on a 1080-wide screen
            // with left 100 and width 500, the right margin is 480.
            if (pWidth > 0)
                webView.Call("SetMargins", pLeft, pTop, Screen.width - pLeft - pWidth, Screen.height - pTop - pHeight);

            // The delegate is kept in a static field so it stays reachable for as long as it is
            // registered with the native side.
            if (ajs == null) ajs = OnLoadingMessage;
            _WebViewPlugin_RegisterCallback(ajs);
            instanceList.Add(this);
        }
        private string loadedURL = string.Empty;

        private static OnLoadingMessageDelegate ajs;

        [DllImport("WebViewPluginJNI", EntryPoint = "_WebViewPlugin_RegisterCallback")]
        private static extern void _WebViewPlugin_RegisterCallback(OnLoadingMessageDelegate onLoadingMessage);

        [MonoPInvokeCallback(typeof(OnLoadingMessageDelegate))]
        static private bool OnLoadingMessage(string webViewId, string message)
        {
            // Does a linear search by ID and skips null entries, since destroyed Unity objects
            // compare equal to null.
            WebView instance = instanceList.Find(obj => obj != null && obj.webViewId == webViewId);
            if (instance != null)
            {
                // Returns true when there is no handler or the handler accepts. Returns false when
                // the handler rejects or no instance has the ID.
                if ((instance.OnUrlLoading == null) || instance.OnUrlLoading(instance, message))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnDestroy()
        {
            DeleteTMP(string.Empty);
            // The instance leaves instanceList only if its Java object was created.
            if (webView == null) return;
            webView.Call("Destroy");
            webView = null;
            instanceList.Remove(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SetVisibility(false);
        }

        public void SetRect(int left, int top, int width, int height)
        {
            // Skips the native call when OnLayout reports an unchanged rectangle.
            if (left == pLeft && top == pTop && width == pWidth && height == pHeight) return;

            pLeft = left;
            pTop = top;
            pWidth = width;
            pHeight = height;

            // The rectangle is stored before this check, so Init can apply it later.
            if (webView == null) return;
            webView.Call("SetMargins", left, top, Screen.width - left - width, Screen.height - top - height);
        }

        /// <summary>
        /// Sets the visibility of the webview.
        /// </summary>
        public void SetVisibility(bool v)
        {
            if (webView == null) return;
            webView.Call("SetVisibility", v);
        }

        private void DeleteTMP(string url)
        {
            // A file is deleted only when both URLs are non-empty, the new URL differs from the
            // old one, the old one is a file URI, and isTMP is set.
            if (string.IsNullOrEmpty(loadedURL) || string.IsNullOrEmpty(url)) return;
            Uri uri = new Uri(loadedURL);
            if (loadedURL != url && uri.IsFile && isTMP) System.IO.File.Delete(uri.LocalPath);
        }

        /// <summary>
        /// Loads the URL.
        /// </summary>
        public bool LoadURL(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Debug.Log("WebView loadURL url is empty or null");
                return false;
            }

            // Loading about:blank leaves loadedURL alone, so the previously loaded file is still
            // tracked for deletion.
            if (url != "about:blank")
            {
                DeleteTMP(url);
                loadedURL = url;
            }

            // loadedURL has already been updated at this point. A call made before Init therefore
            // records the URL but returns false.
            if (webView == null) return false;
            webView.Call("LoadURL", url);
            return true;
        }

        public void EvaluateJS(string js)
        {
            if (webView == null) return;
            // Script runs by loading a javascript: URL through the same plugin call.
            webView.Call("LoadURL", "javascript:" + js);
        }

        public void LoadHTMLstring(string htmlString)
        {
            // Every call writes the same path. When that path is already loaded, DeleteTMP sees an
            // equal URL and keeps the file, which has just been overwritten.
            string path = System.IO.Path.Combine(Application.persistentDataPath, "tmp.html");
            Utils.WriteAllText(path, htmlString);
            LoadURL(path);
        }

        public void CallFromJS(string message)
        {
            Debug.Log(message);
            if (callback != null) callback(message);
        }

        /// <summary>
        /// Shared by all instances. Init adds to it and OnDestroy removes from it.
        /// </summary>
        private static List<WebView> instanceList = new List<WebView>();

        public void SetAlpha(float alpha)
        {
            if (webView == null) return;
            webView.Call("SetAlpha", alpha);
        }

        public void Update()
        {
        }

        public override void OnLayout()
        {
            // Position and size are centred, with y growing upward from the screen centre.
            // Example: on a 1920×1080 screen, position (0,0) and size (400,300) give pmin
            // (-200,-150) and pmax (200,150), so left is 760, top is 390, width is 400 and height
            // is 300.
            Vector2 pmin = position - size / 2f;
            Vector2 pmax = position + size / 2f;

            // Keeping the width at least 1 makes it count as set for the pWidth check in Init.
            int width = Math.Max(1, (int)size.x);
            int height = Math.Max(1, (int)size.y);

            SetRect((int)(pmin.x + Screen.width / 2f), (int)(Screen.height / 2.0f - pmax.y), width, height);
        }

        public override bool IsScrollable()
        {
            return true;
        }
    }

}
