/*
 * Extension methods on WebView that copy a bundled set of HTML resources from StreamingAssets into
 * an HTML folder under the temporary cache, then load pages or read text from there. The static
 * constructor forces a full copy once. Each public loading method first calls
 * PrepareLocalHtmlData(false), which copies again only if that folder is missing. Inline HTML is
 * written to a randomly named .html file in the same folder, so relative references in it resolve
 * against the copied resources.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.Interface
{
public static class LocalHtmlWebViewExtensions
{
    // ----------------------------------------------------------------------------

    /// <summary>
    /// LocalHtmlWebViewExtensions class static constructor.
    /// </summary>
    static LocalHtmlWebViewExtensions()
    {
        PrepareLocalHtmlData(true);
    }

    // ----------------------------------------------------------------------------

    /// <summary>
    /// Web html file store path.
    /// </summary>
    public static string LocalHtmlPath(this WebView webView)
    {
        // The webView argument is ignored, which is why PrepareLocalHtmlData can call this with
        // null.
        return Path.Combine(Application.temporaryCachePath, "HTML");
    }

    /// <summary>
    /// Web html file store url.
    /// </summary>
    public static string LocalHtmlUrl(this WebView webView)
    {
        return new System.Uri(webView.LocalHtmlPath()).AbsoluteUri;
    }

    // ----------------------------------------------------------------------------

    /// <summary>
    /// Support for old webview behavior.
    /// </summary>
    /// <param name="webView">Web view object.</param>
    /// <param name="url">URL string.</param>
    public static bool LoadLocalURL(this WebView webView, string url)
    {
        bool result = true;

        // Restores the resource copy if the cache folder was removed, before the URL is loaded.
        PrepareLocalHtmlData(false);

        result = webView.LoadURL(url);

        return result;
    }

    /// <summary>
    /// Load html from a string.
    /// </summary>
    /// <param name="webView">Web view object.</param>
    /// <param name="htmlString">Html string.</param>
    public static bool LoadHtmlStringWithLocalHtmlResources(this WebView webView, string htmlString)
    {
        bool result = true;

        PrepareLocalHtmlData(false);

        // A random name such as abc123de.xyz becomes abc123de.html.
        string tmpFilename = Path.ChangeExtension(Path.GetRandomFileName(), "html");
        string tmpFileDir = webView.LocalHtmlPath();
        string tmpFilePath = Path.Combine(tmpFileDir, tmpFilename);

        // If the write fails, nothing is loaded and false is returned.
        if (!Utils.WriteAllTextSafe(tmpFilePath, htmlString))
        {
            result = false;
        }

        if (result)
        {
            string tmpPath = webView.LocalHtmlUrl();
            string tmpUrl = Path.Combine(tmpPath, tmpFilename);
            webView.isTMP = true;
            result = webView.LoadURL(tmpUrl);
        }

        return result;
    }

		public static string ReadTextLocalHtmlResource(this WebView webView, string path)
		{
			PrepareLocalHtmlData(false);
			// The path is used as given and is not resolved against the HTML folder.
			string text = Utils.ReadAllTextSafe(path);
			return text;
		}
    // ----------------------------------------------------------------------------

    private static void PrepareLocalHtmlData(bool force)
    {
        string htmlRoot = LocalHtmlPath(null);

        // With force false, an existing folder is taken as a complete copy. With force true, the
        // files are copied again over any existing ones.
        if (!force && Directory.Exists(htmlRoot))
        {
            return;
        }

        Directory.CreateDirectory(htmlRoot);

        // html.txt lists one relative path per line, and empty lines such as the one after a
        // trailing newline are skipped. Each listed file is read from StreamingAssets/HTML and
        // written to the same relative path under the cache folder.
        string[] HtmlResourcePaths = Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, "html.txt")).Split('\n');
        foreach (string fileName in HtmlResourcePaths){
			if (string.IsNullOrEmpty(fileName)) continue;
            string srcFile = Path.Combine( Path.Combine( Application.streamingAssetsPath, "HTML"), fileName);
            string outFile = Path.Combine(htmlRoot, fileName);

			// Creates nested folders first for entries like css/style.css.
			string dirName = Path.GetDirectoryName(outFile);
			if (!string.IsNullOrEmpty(dirName)) {
				Directory.CreateDirectory(dirName);
			}
			File.WriteAllBytes(outFile, Utils.LoadBinaryFromStreamingAssets(srcFile));
        };
    }

    // ----------------------------------------------------------------------------
}
}
