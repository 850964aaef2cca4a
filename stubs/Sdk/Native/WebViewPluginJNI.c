/* Stand-in for the native half of the web view plugin (libWebViewPluginJNI on the phone): it keeps
   the callback through which the plugin's pages ask whether a load may go on. */

typedef int (*OnLoadingMessage)(const char *webViewId, const char *message);

static OnLoadingMessage s_onLoadingMessage;

void _WebViewPlugin_RegisterCallback(OnLoadingMessage onLoadingMessage)
{
    s_onLoadingMessage = onLoadingMessage;
}
