/*
 * Fills a news item's link buttons. Each link is wrapped in visibility info, and visible external
 * and Solar Walk 2 links are counted. Each of those groups switches to secondary titles when it
 * has more than one member. Visible links are then assigned to buttons in order, and leftover
 * buttons are hidden. Each button gets its title, an icon from a prefab whose name starts with the
 * link's icon name, and a click handler that opens the link through NewsFeedProvider.
 * FormatCopyright builds HTML anchors for author links.
 */
using System.Collections.Generic;

using UnityEngine;

using Evrerel.Interface;
using Evrerel.Interface.NewsFeed;
using Evrerel.Service;
using Evrerel.Service.Gallery;
using Evrerel.Service.NewsFeed;

public class NewsFeedSolarWalkTune : NewsFeedCustomizer {

	public NewsFeedSolarWalkTune() {
	}

	public void SetLinks(NewsFeedItem news, Button[] buttons, GameObject[] iconPrefabs) {
		List<LinkVisibilityInfo> linkInfo = new List<LinkVisibilityInfo>();
		int linkCount = 0;
		int slw2LinkCount = 0;
		// linkInfo indexes match news.Links indexes, which the button loop relies on when passing
		// news.Links[currentLink].
		for(int i = 0; i < news.Links.Length; i++) {
			linkInfo.Add(new LinkVisibilityInfo(news.Links[i]));
			if(linkInfo[i].type == LinkType.External && linkInfo[i].visible) {
				linkCount++;
			}
			if(linkInfo[i].type == LinkType.SolarWalk2 && linkInfo[i].visible) {
				slw2LinkCount++;
			}
		}
		for(int i = 0; i < linkInfo.Count; i++) {
			// Secondary titles are used only when titles would repeat: two visible external links
			// both switch, while a single one keeps its primary title.
			if(linkCount > 1 && linkInfo[i].type == LinkType.External && linkInfo[i].visible) {
				linkInfo[i].useSecondaryTitle = true;
			}
			if(slw2LinkCount > 1 && linkInfo[i].type == LinkType.SolarWalk2 && linkInfo[i].visible) {
				linkInfo[i].useSecondaryTitle = true;
			}
		}
		int j = 0;
		int currentLink = 0;
		for(; j < buttons.Length; j++) {
			bool showButton = false;
			// currentLink carries over between buttons, so each visible link is placed once; the
			// increment before break steps past the link just used. Buttons beyond the visible
			// links are deactivated, and visible links beyond the buttons are not shown.
			for(; currentLink < linkInfo.Count; currentLink++) {
				var linkData = linkInfo[currentLink];
				if(!linkData.visible) {
					continue;
				}
				TuneLinkButton(buttons[j], linkData, news.Links[currentLink], iconPrefabs, news.ShortID);
				showButton = true;
				currentLink++;
				break;
			}
			buttons[j].SetActive(showButton);
		}
	}

	private static void TuneLinkButton(Button button, LinkVisibilityInfo info, MediaLink link, GameObject[] iconPrefabs, string newsID) {
		// Assumes at least one SpriteText child, including inactive children.
		var text = button.GetComponentsInChildren<SpriteText>(true)[0];
		text.Text = info.Title;
		float width = text.GetTextWidth(text.Text);

		Sprite icon = button.GetChild<Sprite>("Icon", false);
		float borderMinX = 10;
		string iconName = info.iconName;
		GameObject prefab = null;
		for(int i = 0; i < iconPrefabs.Length; i++) {
			if(iconPrefabs[i].name.StartsWith(iconName)) {
				prefab = iconPrefabs[i];
				break;
			}
		}
		// Without a matching prefab, the button ends up with no icon.
		if(prefab == null) {
			iconName = string.Empty;
		}
		if(icon != null && string.IsNullOrEmpty(iconName)) {
			// When removing an existing icon, its left border is kept as the text's left padding.
			borderMinX = icon.BorderMin.x;
			GameObject.Destroy(icon.gameObject);
		}
		else if(!string.IsNullOrEmpty(iconName)) {
			if(icon != null) {
				GameObject.Destroy(icon.gameObject);
			}
			icon = Utils.CreateComponent<Sprite>(prefab);
			icon.name = "Icon";
			icon.transform.parent = button.transform;
			icon.transform.localPosition = Vector3.back;
			// A new icon pushes the text right by its width plus both borders, e.g. borders 8 and
			// 12 with width 40 give 60.
			borderMinX = icon.BorderMax.x + icon.BorderMin.x + icon.DesignSize.x;
			icon.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		}
		text.BorderMin.x = borderMinX;
		button.OnButtonClick = (Button _) => {
			Audio.PlayClick();
			// The event label falls back to the news ID when the link has no title.
			string eventLabel = string.IsNullOrEmpty(link.Title) ? newsID : link.Title;
			NewsFeedProvider.OpenUrl(link.Url, "button", eventLabel);
		};
	}

	public string FormatCopyright(NewsFeedItem news) {
		string copyright = string.Empty;
		for(int i = 0; i < news.Links.Length; i++) {
			if(news.Links[i].IsAuthor) {
				// Several author links are separated by newlines; with no author links, the result
				// is an empty string.
				if(!string.IsNullOrEmpty(copyright)) {
					copyright += "\n";
				}
				copyright += string.Format("<a href=\"{0}\">{1}</a>", news.Links[i].Url, (string.IsNullOrEmpty(news.Links[i].Title) ? "Credits" : news.Links[i].Title));
			}
		}
		return copyright;
	}

}
