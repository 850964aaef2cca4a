/*
 * Maps a URL to an entry in the inherited appInfos list and gives a rewritten URL for it. Store
 * links are matched by OS id. The "self" scheme maps to the running app's entry. Any other known
 * scheme maps to an installed app's scheme, or else to that app's store URL with isMarketLink set.
 */
using UnityEngine;
using System;

namespace Evrerel
{ 
public class AppFinder : AppIds
	{

		public static AppInfo AnalyzeURL(string url, out string updatedURL, out bool isMarketLink)
		{
			isMarketLink = false;
			updatedURL = url;
			if (string.IsNullOrEmpty (url)) {
				return null;
			}
			bool isMarketURL = url.Contains("play.google.com") || url.Contains("itunes.apple.com");
			if (isMarketURL) {
				AppInfo result = null;
				foreach (var item in appInfos) {
					if (item.OSId == null)
						continue;
					if (url.Contains(item.OSId)) {
						// When several OS ids occur in the URL, a later match replaces the kept
						// one only if its id contains the kept id, so "com.a.b" beats "com.a".
						if (result == null || item.OSId.Contains(result.OSId)) {
							result = item;
						}
					}
				}
				isMarketLink = true;
				return result;
			}
			// The scheme is the text before the first colon, so "game:open" gives "game".
			string scheme = url.Substring (0, url.IndexOf(':'));
			AppInfo selfInfo = null;

			if (scheme == "self") {
				foreach (var item in appInfos) 
                {
					if (item.BundleID == Versions.BundleId)
                    {
						selfInfo = item;
						break;
					}
				}
			}
			if (selfInfo != null) {
                updatedURL = updatedURL.Replace(scheme, selfInfo.scheme);
				return selfInfo;
			}

			bool isKnownScheme = false;
			foreach (var item in appInfos) {
				if (item.scheme != null && scheme == item.scheme) {
					isKnownScheme = true;
					break;
				}
			}
			if (isKnownScheme == false) {
				return null;
			}

			AppInfo installedInfo = null;
			AppInfo marketInfo = null;
			foreach (var item in appInfos) {
				if (item.scheme == scheme || item.baseScheme == scheme) {
					bool isInstalled = Market.IsAppInstalledByID (item.OSId);
					if (isInstalled) {
						installedInfo = item;
					} else {
						marketInfo = item;
					}
					// Only the first entry whose scheme or baseScheme matches is tried, installed
					// or not.
					break;
				}
			}
			if (installedInfo != null) {
				// Replace swaps every occurrence of the scheme text, not just the prefix.
				updatedURL = url.Replace(scheme, installedInfo.scheme);
				return installedInfo;
			} 
			if (marketInfo != null) {
				updatedURL = marketInfo.MarketURL;
				isMarketLink = true;
				return marketInfo;
			}
			Debug.LogError ("Analyze url error: "+ url);
			return null;
		}

		/// <summary>
		/// Scheme of the entry whose BundleID equals the running app's, or null if none matches.
		/// </summary>
		public static string SelfURL
		{
			get{
				AppInfo selfInfo = null;
				foreach (var item in appInfos) {
					if (item.BundleID == Versions.BundleId)
					{
						selfInfo = item;
						break;
					}
				}
				if (selfInfo == null)
					return null;
				return selfInfo.scheme;
			}
		}
	}
}
