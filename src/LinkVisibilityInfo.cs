/*
 * Sorts a media link into a LinkType, then derives from that type an icon name, a localized button
 * title, a secondary title and whether the link is shown. The checks run in order: app URL
 * schemes, then store hosts, then the author relation, and anything else is external. Title gives
 * the secondary title only when useSecondaryTitle is set and it is non-empty.
 */
using System.Linq;
using Evrerel.Service.Gallery;
using Evrerel.Service.NewsFeed;

public class LinkVisibilityInfo
{
    public bool useSecondaryTitle;

    public string localizedTitle { get; private set; }
    public string secondaryTitle { get; private set; }
    public string iconName { get; private set; }
    public LinkType type { get; private set; }
    public bool visible { get; private set; }

    public string Title
    {
        get
        {
            if (useSecondaryTitle && !string.IsNullOrEmpty(secondaryTitle))
                return secondaryTitle;
            return localizedTitle;
        }
    }

    public LinkVisibilityInfo(MediaLink link)
    {
        // Earlier checks win; for example, a store URL that also has the author relation is typed
        // Store.
        if (NewsFeedFormatter.IsSW2Scheme(link.Url))
            type = LinkType.StarWalk2;
        else if (NewsFeedFormatter.IsSLW2Scheme(link.Url))
            type = LinkType.SolarWalk2;
        else if (link.Url.Contains("play.google.com") || link.Url.Contains("itunes.apple.com"))
            type = LinkType.Store;
        else if (link.Relations.Contains("author"))
            type = LinkType.Copyright;
        else
            type = LinkType.External;

        switch (type)
        {
            case LinkType.StarWalk2:
                iconName = "StarWalk2";
                break;
            case LinkType.SolarWalk2:
                iconName = "SolarWalk2";
                break;
            case LinkType.Store:
                iconName = "GooglePlay";
                break;
            default:
                iconName = "Web";
                break;
        }

        switch (type)
        {
            case LinkType.StarWalk2:
                localizedTitle = Localization.Localize("NewsFeedOpenStarWalk2", "newsfeed");
                break;
            case LinkType.SolarWalk2:
                localizedTitle = Localization.Localize("NewsFeedOpenSolarWalk2", "newsfeed");
                break;
            case LinkType.Store:
                localizedTitle = Localization.Localize("NewsFeedInstall", "newsfeed");
                break;
            case LinkType.Copyright:
                localizedTitle = Localization.Localize("NewsFeedSource", "newsfeed");
                break;
            case LinkType.External:
                localizedTitle = Localization.Localize("NewsFeedWeb", "newsfeed");
                break;
        }

        // Defaults to the link's own title. For app links, a non-empty object name from
        // GetObjectNameByURL replaces it.
        secondaryTitle = link.Title;

        bool isAppLink = type == LinkType.StarWalk2 || type == LinkType.SolarWalk2;
        if (isAppLink && NewsFeedFormatter.GetObjectNameByURL != null)
        {
            var objectName = NewsFeedFormatter.GetObjectNameByURL(link.Url);
            if (!string.IsNullOrEmpty(objectName))
                secondaryTitle = objectName;
        }

        // Only "related" links with a URL are shown, and App Store links are always hidden.
        visible = link.IsRelated;
        if (link.Url.Contains("itunes.apple.com"))
            visible = false;
    }
}
