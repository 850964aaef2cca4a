/*
 * Turns a path, app name or bundle identifier into a store URL, logs it, and opens it with Unity.
 * Known apps get a details page, web URLs pass through unchanged, and any other text becomes a
 * publisher search.
 */
using UnityEngine;
using System;
using Evrerel;
using Evrerel.Metrics;
using Evrerel.Service.Apps;

public class Market
{
	public static string EvrerelApps { get { return "Evrerel%20Technology"; } }

	public static void OpenMarketToRate(string path, bool showInsideApp = false, string source=null, string campaign=null)
	{
		OpenMarket(path, showInsideApp, source, campaign, true);
	}

	private static AppInfo AppByIndentifier (string identifier)
	{
		AppInfo app = AppIds.Instance.AppByName(identifier);
		return app ?? AppIds.Instance.AppByBundleIdentifier (identifier);
	}

	public static void OpenMarket (string path, bool showInsideApp = false, string source=null, string campaign=null, bool openToRate=false)
	{
		// Placeholders are replaced before the app lookup, so "%BUNDLE_ID%" can resolve to a known
		// app.
		path = path.Replace ("%BUNDLE_ID%", Versions.BundleId);
		path = path.Replace ("%EVREREL_APPS%", EvrerelApps);

		AppInfo app = AppByIndentifier (path);
		if (app != null) {
			path = "market://details?id=" + app.MarketIdentifier;

			if (!string.IsNullOrEmpty (campaign) && !string.IsNullOrEmpty (source)) {
				// The "=" and "&" are percent-encoded so both UTM pairs stay inside one referrer
				// value.
				path += "&referrer=utm_source%3D" + source + "%26utm_campaign%3D" + campaign;
			}

		} else if (!path.StartsWith ("http://") && !path.StartsWith ("https://")) {
			path = "market://search?q=pub:" + path;
		}

		Analytics.LogEvent ("Market", "OpenURL", path, false);

		Application.OpenURL (path);
	}
}
