using System;
using UnityEngine;
using Evrerel.Service.Gallery;

namespace Evrerel.Service.NewsFeed {
	public static class NewsFeedFormatter {
		#region UrlSchemes
		private static readonly string sw2Scheme = "starwalk2://";
		private static readonly string sw2freeScheme = "starwalk2free://";
		private static readonly string slw2Scheme = "solarwalk2://";
		private static readonly string slw2freeScheme = "solarwalk2free://";		
		private static readonly string slw2eduScheme = "solarwalk2edu://";
		#endregion

		private static readonly string selfSchemeTemplate = "self://";
		public static string selfScheme;

		#region Data item formatting

		public static Func<string, string> GetObjectNameByURL;

		public static string FormatName(this NewsFeedItem item) {
			return item.Name;
		}

		public static string FormatOriginalName(this NewsFeedItem item) {
			string origName;
			// Returns null when there is no "en" entry, so callers must handle a missing original.
			if(item.Names.TryGetValue("en", out origName)) {
				return origName;
			}
			return null;
		}

		public static bool IsTranslated(NewsFeedItem item) {
			var lang = Localization.activeLanguageShort;
			// English is never reported as translated, even when an "en" name exists.
			if(lang != "en" && item.Names.ContainsKey(lang)) {
				return true;
			}
			return false;
		}

		public static bool IsAutoTranslated(this NewsFeedItem item) {
			var lang = Localization.activeLanguageShort;
			return item.AutoLocalization.GetOrElse(lang, false);
		}

		public static string FormatDate(this NewsFeedItem item) {
			// Converts to local time before formatting with the region culture: abbreviated month,
			// day without a leading zero, and a four-digit year.
			return item.StartDate.ToLocalTime().ToString("MMM d, yyyy", Localization.RegionCultureInfo);
		}

		public static string FormatDescription(this NewsFeedItem item) {
			return item.Description;
		}

		public static string FormatOriginalDescription(this NewsFeedItem item) {
			string origDesc;
			if(item.Descriptions.TryGetValue("en", out origDesc)) {
				return origDesc;
			}
			return null;
		}

		public static string FormatLinkTitle(MediaLink link) {
			// An explicit title wins; otherwise a generic localized label is chosen by scheme
			// family. FormatLinkTitleSimple below skips this check and always uses the generic
			// label.
			if(!string.IsNullOrEmpty(link.Title)) {
				return link.Title;
			}
			if(IsSW2Scheme(link.Url)) {
				return Localization.Localize("NewsFeedOpenStarWalk2", "newsfeed");
			}
			if(IsSLW2Scheme(link.Url)) {
				return Localization.Localize("NewsFeedOpenSolarWalk2", "newsfeed");
			}
			return Localization.Localize("NewsFeedOpenExternal", "newsfeed");
		}

		public static string FormatLinkTitleSimple(MediaLink link)
		{
			if(IsSW2Scheme(link.Url))
			{
				return Localization.Localize("NewsFeedOpenStarWalk2", "newsfeed");
			}
			if(IsSLW2Scheme(link.Url))
			{
				return Localization.Localize("NewsFeedOpenSolarWalk2", "newsfeed");
			}
			return Localization.Localize("NewsFeedOpenExternal", "newsfeed");
		}

		private static bool IsSelfScheme(string url, string scheme) {
			return url.StartsWith(selfSchemeTemplate) && selfScheme == scheme;
		}

		public static bool IsSW2Scheme(string url) {
			if(url.StartsWith(sw2Scheme)) {
				return true;
			}
			if(url.StartsWith(sw2freeScheme)) {
				return true;
			}
			if(url.StartsWith(selfSchemeTemplate) && !string.IsNullOrEmpty(selfScheme)) {
				if(selfScheme == sw2Scheme || selfScheme == sw2freeScheme) {
					return true;
				}
			}
			return false;
		}

		public static bool IsSLW2Scheme(string url) {
			if(url.StartsWith(slw2Scheme)) {
				return true;
			}
			if(url.StartsWith(slw2freeScheme)) {
				return true;
			}
			if(url.StartsWith(slw2eduScheme)) {
				return true;
			}
			// Same rule as in IsSW2Scheme, for the three Solar Walk 2 schemes.
			if(url.StartsWith(selfSchemeTemplate) && !string.IsNullOrEmpty(selfScheme)) {
				if(selfScheme == slw2Scheme || selfScheme == slw2freeScheme || selfScheme == slw2eduScheme) {
					return true;
				}
			}
			return false;
		}

		public static string FormatUrl(MediaLink link) {
			if(!IsInternalUrl(link.Url)) {
				return link.Url;
			}

			return FormatInternalUrl(link.Url);
		}

		public static string FormatInternalUrl(string url) {
			// Transform scheme if needed
			if(!string.IsNullOrEmpty(selfScheme) && !url.StartsWith(selfSchemeTemplate)) {
				// Inside free application
				if(selfScheme == sw2freeScheme) {
					url = url.Replace(sw2Scheme, sw2freeScheme);
				}
				// Inside free application
				if(selfScheme == slw2freeScheme) {
					url = url.Replace(slw2Scheme, slw2freeScheme);
				}
				// Inside EDU application
				if(selfScheme == slw2eduScheme) {
					url = url.Replace(slw2Scheme, slw2eduScheme);
				}
			}
			// First attempt: the URL as it stands after any rewrite.
			if(Singleton<OpenURLManager>.Instance.CanOpenURL(url)) {
				return url;
			}

			// if url is self but url is not correct use own scheme
			if(url.StartsWith(selfSchemeTemplate) && !string.IsNullOrEmpty(selfScheme)) {
				string correctUrl = url.Replace(selfSchemeTemplate, selfScheme);
				if(Singleton<OpenURLManager>.Instance.CanOpenURL(correctUrl)) {
					return correctUrl;	
				}
			}
			string altUrl = string.Empty;

			// Try to fix scheme
			if(url.StartsWith(sw2Scheme)) {
				altUrl = url.Replace(sw2Scheme, sw2freeScheme);
			} else if(url.StartsWith(slw2Scheme)) {
				altUrl = url.Replace(slw2Scheme, slw2freeScheme);
			}
			if(!string.IsNullOrEmpty(altUrl) && Singleton<OpenURLManager>.Instance.CanOpenURL(altUrl)) {
				return altUrl;	
			}

			// Last attempt for Solar Walk 2: the edu variant.
			if(url.StartsWith(slw2Scheme)) {
				var eduUrl = url.Replace(slw2Scheme, slw2eduScheme);
				if(!string.IsNullOrEmpty(eduUrl) && Singleton<OpenURLManager>.Instance.CanOpenURL(eduUrl)) {
					return eduUrl;
				}
			}

			// Null means no check above found a URL that OpenURLManager can open.
			return null;
		}

		public static string FormatInternalStoreParam(string url) {
			if(url.StartsWith(sw2Scheme)) {
				return "StarWalk2Free";
			}
			if(url.StartsWith(slw2Scheme)) {
				return "SolarWalk2Free";
			}
			return null;
		}

		public static string FormatIcon(this MediaLink link) {
			// Returns an icon key per scheme family, or null for external links.
			if(IsSW2Scheme(link.Url)) {
				return "StarWalk2";
			}
			if(IsSLW2Scheme(link.Url)) {
				return "SolarWalk2";
			}
			return null;
		}
		public static bool IsInternalUrl(string url) {
			if(url.StartsWith(sw2Scheme) || url.StartsWith(slw2Scheme) || url.StartsWith(sw2freeScheme) || url.StartsWith(slw2freeScheme) || url.StartsWith(slw2eduScheme)
				|| (url.StartsWith(selfSchemeTemplate) && !string.IsNullOrEmpty(selfScheme))) {
				return true;
			}
			return false;	
		}

		public static bool IsAllowedInternalUrl(string url) {
			if(url.StartsWith(sw2Scheme) || url.StartsWith(slw2Scheme)
			   || (url.StartsWith(selfSchemeTemplate) && !string.IsNullOrEmpty(selfScheme))) {
				return true;
			}
			return false;	
		}
		#endregion

	}
}
