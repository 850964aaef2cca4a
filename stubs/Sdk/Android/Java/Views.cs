// Stand-in for the app's native Android views (com.evrerel.unityedittext.EditTextPlugin, net.gree.unitywebview.WebViewPlugin): state is kept, nothing is drawn.
using System.Collections.Generic;

namespace SdkStandIns.Android
{
    // What the native views over the player's view (text field, web view, camera preview) share.
    public abstract class OverlayPluginStandIn
    {
        public bool Destroyed;
        public bool Visible = true;
        public int[] Margins = new int[4];

        public void Destroy()
        {
            Destroyed = true;
        }

        public void SetMargins(int left, int top, int right, int bottom)
        {
            Margins = new[] { left, top, right, bottom };
        }

        public void SetVisibility(bool visible)
        {
            Visible = visible;
        }
    }

    // A native text field over the player's view. Every text change (SetText, or a test's
    // TypeText) sends TextChangedMessage(text) to the GameObject named in Init, as the field's
    // text watcher does.
    [JavaClass("com.evrerel.unityedittext.EditTextPlugin")]
    public class EditTextPluginStandIn : OverlayPluginStandIn
    {
        // For tests: the fields made, in order.
        public static readonly List<EditTextPluginStandIn> Instances = new List<EditTextPluginStandIn>();

        public string ObjectName;
        public float TextSize;
        public float[] Color = { 0f, 0f, 0f, 1f };
        public string Text = string.Empty;
        public int SelectionStart;
        public int SelectionEnd;

        public EditTextPluginStandIn()
        {
            Instances.Add(this);
        }

        // For tests: the live field made for that GameObject name, or null.
        public static EditTextPluginStandIn Find(string objectName)
        {
            for (int i = Instances.Count - 1; i >= 0; i--)
            {
                if (Instances[i].ObjectName == objectName && !Instances[i].Destroyed)
                {
                    return Instances[i];
                }
            }
            return null;
        }

        // For tests: the user types text in place of the current text.
        public void TypeText(string text)
        {
            SetText(text, (text ?? string.Empty).Length);
        }

        public void Init(string objectName)
        {
            ObjectName = objectName;
        }

        public void SetTextSize(float size)
        {
            TextSize = size;
        }

        public void SetColor(float r, float g, float b, float a)
        {
            Color = new[] { r, g, b, a };
        }

        public string GetText()
        {
            return Text;
        }

        public void SetText(string text)
        {
            SetText(text, (text ?? string.Empty).Length);
        }

        public void SetText(string text, int cursor)
        {
            Text = text ?? string.Empty;
            int c = cursor < 0 ? 0 : cursor > Text.Length ? Text.Length : cursor;
            SelectionStart = c;
            SelectionEnd = c;
            if (!Destroyed && !string.IsNullOrEmpty(ObjectName))
            {
                UnityPlayerStandIn.UnitySendMessage(ObjectName, "TextChangedMessage", Text);
            }
        }

        public int GetSelectionStart()
        {
            return SelectionStart;
        }

        public int GetSelectionEnd()
        {
            return SelectionEnd;
        }

        static void ResetStandIn()
        {
            Instances.Clear();
        }
    }

    // A web page over the player's view. Pages are not fetched; LoadURL records the address.
    [JavaClass("net.gree.unitywebview.WebViewPlugin")]
    public class WebViewPluginStandIn : OverlayPluginStandIn
    {
        // For tests: the views made, in order.
        public static readonly List<WebViewPluginStandIn> Instances = new List<WebViewPluginStandIn>();

        public string Id;
        public float Alpha = 1f;
        public readonly List<string> LoadedUrls = new List<string>();

        public WebViewPluginStandIn()
        {
            Instances.Add(this);
        }

        public string CurrentUrl
        {
            get { return LoadedUrls.Count > 0 ? LoadedUrls[LoadedUrls.Count - 1] : null; }
        }

        public void Init(string id)
        {
            Id = id;
        }

        public void LoadURL(string url)
        {
            LoadedUrls.Add(url);
        }

        public void SetAlpha(float alpha)
        {
            Alpha = alpha;
        }

        static void ResetStandIn()
        {
            Instances.Clear();
        }
    }
}
