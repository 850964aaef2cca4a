using System;
using UnityEngine;
using Evrerel.Service.Apps;
using Evrerel.Service.NewsFeed;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
	// Links into the program: the link it was opened with, a news item's internal link and an
	// opened push's url. A link to an object of the sky ("<scheme>://object?name=<tag>") selects
	// it, an app's link that the news would send to the market goes there, another app's link goes
	// to that app or its market page; the rest is left alone.
	public partial class InterfaceScript
	{
		const string ObjectLink = "://object?name=";

		void ListenToLinks()
		{
			NewsFeedFormatter.GetObjectNameByURL = url => { var obj = LinkedObject(url); return obj != null ? obj.Title : null; };
			OpenURLManager.Instance.OpenedByURL += OpenLink;
			NewsFeedProvider.Instance.OnRedirectInternalURL += OpenLink;
			NotificationScript.Instance.OnRemoteNotificationReceived += (sender, e) => { var url = e.dict != null ? e.dict["url"] as string : null; if (url != null) OpenLink(url); };
		}

		static SkyObject LinkedObject(string url)
		{
			int at = url.IndexOf(ObjectLink);
			return at < 0 ? null : SkyCore.objects.SkyObjectByTag(Uri.UnescapeDataString(url.Substring(at + ObjectLink.Length)));
		}

		void OpenLink(string url)
		{
			string appURL;
			bool isMarketLink;
			var obj = LinkedObject(url);
			var storeParam = NewsFeedFormatter.FormatInternalStoreParam(url);
			var app = AppIds.Instance.AnalyzeURL(url, out appURL, out isMarketLink);
			if (obj != null)
				CloseAllPanelsAndPerformAction(() => SelectLinked(obj));
			else if (storeParam != null)
				Market.OpenMarket(storeParam, true, AppIdentifier.ApplicationIdentifier, "link");
			else if (app != null && isMarketLink)
				Market.OpenMarket(app.Name, true, AppIdentifier.ApplicationIdentifier, "link");
			else if (app != null && app != AppIds.Instance.SelfApp)
				Application.OpenURL(appURL);
		}

		/// <summary>
		/// As the search selects: the camera flies to the object unless the spotter is on.
		/// </summary>
		void SelectLinked(SkyObject obj)
		{
			SkyCore.selection.SelectedObject = obj;
			if (!SkyCore.spotterSwitcher.On)
				SkyCore.skyViewer.SetObserverCamera(obj, 0f, () => {});
		}
	}
}
