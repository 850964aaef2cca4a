using System.Linq;
using Evrerel.Interface;
using Evrerel.Interface.NewsFeed;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    public class SkyTonightViewTests : Interface.InterfaceFixture
    {
        [Fact]
        public void TheNewsSkyTonightButtonShowsTheEventsAndSelectingOneShowsItsNextRiseOrSetAndItsChart()
        {
            var ui = StartSky();
            Versions.Init();
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("News"));
            // The news view shows Sky Tonight on its button's tap.
            var news = ui.GetComponentInChildren<NewsFeedViewSW>();
            var sky = news.GetChild<SkyTonightView>("SkyTonight");
            Assert.False(sky.gameObject.activeSelf);
            Tap(news.GetChildRecursively<ListItem>("SkyTonightButton"));
            var title = sky.GetChildRecursively<SpriteText>("Title");
            // Six events, the one whose object the sky model does not hold left out.
            Assert.True(Player.Program.RunUntil(() => sky.GetComponentsInChildren<SkyTonightPicture>().Length == 5, 300));

            // The first event is selected as the list comes in: its object's next crossing of the
            // horizon, with the arrow, and the chart's rise and set.
            Assert.Equal("Jupiter", title.Text);
            Assert.Matches(@"^\d{1,2}:\d\d", sky.GetChildRecursively<SpriteText>("Time").Text);
            Assert.True(sky.GetChildRecursively<Evrerel.Interface.Sprite>("Arrow").gameObject.activeSelf);
            var tags = sky.GetComponentInChildren<PlotControl>().transform.Find("Tags").GetComponentsInChildren<SpriteText>().Select(t => t.Text).ToArray();
            Assert.Contains("RISE", tags);
            Assert.Contains("SET", tags);

            Tap(sky.GetComponentsInChildren<SkyTonightPicture>()[1]);
            Assert.Equal("Full Moon", title.Text);
            Assert.StartsWith("The Moon is opposite the Sun", sky.GetChildRecursively<SpriteText>("Description").Text);

            // Its bar's back goes back to the news.
            Tap(news.GetChild<NavigationBar>("SkyTonightBar").GetChild<Button>("BackButton"));
            Assert.False(sky.gameObject.activeSelf);
            Assert.True(news.IsOpened);
        }
    }
}
