using System.Linq;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.Interface.NewsFeed;
using Evrerel.Service.NewsFeed;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    public class NewsFeedViewTests : Interface.InterfaceFixture
    {
        [Fact]
        public void NewsItemOpensInTheDetailWithItsPictureLinksAndShare()
        {
            var ui = StartSky();
            Versions.Init();
            // The menu's news item starts the feed as the menu builds it, and opens it in place of the menu.
            Tap(ui.GetChild<Button>("MenuButton"));
            // The wait for three items comes before the News row is tapped, so the list has rows
            // to build.
            Assert.True(Player.Program.RunUntil(() => NewsFeedProvider.Instance.Items.Length == 3, 300));
            Tap(Row("News"));
            Run(20);
            var view = ui.GetComponentInChildren<NewsFeedViewSW>();
            var rows = view.GetComponentInChildren<NewsFeedList>().GetComponentsInChildren<ListItem>();
            // The rows are labelled with the item names, in feed order.
            Assert.Equal(new[] { "Jupiter at its brightest", "The Leonids peak", "A new moon for Saturn" }, rows.Select(r => r.GetChild<SpriteText>("Text").Text));

            Tap(rows[1]);
            Run(20);
            var detail = view.GetComponentInChildren<NewsFeedDetailView>();
            Assert.Equal("The Leonids peak", detail.GetChildRecursively<SpriteText>("Title").Text);
            Assert.Equal("Nov 17, 2026", detail.GetChildRecursively<SpriteText>("Date").Text);
            var picture = detail.GetComponentInChildren<NewsFeedDetailPicture>();
            // The detail picture is loaded at the full 1920x1080 size.
            Assert.True(Player.Program.RunUntil(() => picture.ImageSize == new Vector2(1920, 1080), 300));

            var link = detail.GetChildRecursively<Button>("Link1");
            // The first link button is labelled Open, and tapping it opens the item's link.
            Assert.Equal("Open", link.GetComponentInChildren<SpriteText>().Text);
            Tap(link);
            Assert.Contains("http://news.example/leonids", EngineLoop.OpenedUrls);

            // The share button belongs to the view, not the detail. It shares the open item's
            // title and link, and Single checks that exactly one share was made.
            Tap(view.GetChildRecursively<Button>("ShareButton"));
            var shared = SharingPluginStandIn.Shared.Single();
            Assert.Equal(new[] { "The Leonids peak", "http://news.example/leonids" }, new[] { shared.Text, shared.Url });

            // A tap on the picture fades the bar out to leave it alone on screen; the next brings it back.
            var bar = view.GetChildRecursively<NavigationBar>("DetailBar");
            Tap(picture);
            Run(20);
            // Exact alpha values: after 20 frames the fade has finished.
            Assert.Equal(0f, bar.alpha);
            Tap(picture);
            Run(20);
            Assert.Equal(1f, bar.alpha);
        }
    }
}
