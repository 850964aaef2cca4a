/*
 * Tests the news feed provider: which items count as new or unseen across restarts, item text in
 * the active language, conditional download of an unchanged feed, items left out for being broken,
 * filtered out or badly dated, and loading an item beyond the limit by its id. Launch stands for
 * an app start: it resets the engine loop and the dispatcher, counts OnItemsLoaded calls, calls
 * Init, and waits for both the expected number of items and a new feed request in the server log.
 * Tests add documents to the test database with Admin before a launch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Evrerel.Service.NewsFeed;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    public class NewsFeedTests : Start.StartFixture
    {
        /// <summary>
        /// Admin path prefix for a document in the gallery database that the feed reads.
        /// </summary>
        const string Db = "/_test/doc/couchdb.game-host.example/evrerel-gallery-v2/";

        public NewsFeedTests()
        {
            Versions.Init();
        }

        /// <summary>
        /// Builds a medium document in the news folder with a timestamp, an apps value, a name and
        /// one 320x180 PNG attachment. The values are pasted in unescaped, so they must not contain
        /// quotes.
        /// </summary>
        static string News(string name, string timestamp, string apps = "skymap")
        {
            return "{\"type\": \"medium\", \"folders\": [\"news\"], \"data\": {\"timestamp\": \"" + timestamp + "\", \"apps\": \"" + apps + "\", \"name\": \"" + name + "\"}, \"_attachments\": {\"320x180\": {\"content_type\": \"image/png\"}}}";
        }

        /// <summary>
        /// Counts OnItemsLoaded calls. Launch sets it back to zero each time.
        /// </summary>
        static int loads;

        // The app started again: a new provider over the files the last one kept. Frames run until
        // the expected items are in and the server has answered.
        NewsFeedProvider Launch(int items, string[] filters = null, int limit = 50)
        {
            EngineLoop.Reset();
            Dispatcher.Instance.Ensure();
            var feed = NewsFeedProvider.Instance;
            loads = 0;
            feed.OnItemsLoaded += () => loads++;
            // Counts the feed requests made so far, so that the wait below needs a new one.
            int asked = FeedRequests().Count();
            feed.Init(filters ?? new string[0], limit);
            // Checking the item count alone could pass on cached items before the server answers,
            // so the wait also needs a fresh feed request.
            Assert.True(Player.Program.RunUntil(() => feed.Items.Length == items && FeedRequests().Count() > asked, 300));
            // Ten more frames let callbacks that come after the server's answer finish.
            Player.Program.RunUntil(null, 10);
            return feed;
        }

        /// <summary>
        /// Reads the server log and keeps the feed requests. ToList takes a snapshot, so Count and
        /// Last see the log as it stood when this was called.
        /// </summary>
        IEnumerable<JsonElement> FeedRequests()
        {
            return JsonDocument.Parse(Admin("GET", "/_test/log")).RootElement.GetProperty("requests").EnumerateArray()
                .Where(r => r.GetProperty("path").GetString().EndsWith("media_by_folder_with_timestamp")).ToList();
        }

        [Fact]
        public void FeedCountsNewItemsKeepsReadAndSeenAcrossRestartsAndOpensLinks()
        {
            var feed = Launch(3);
            Assert.Equal(new[] { "medium_2_news1", "medium_2_news2", "medium_2_news3" }, feed.Items.Select(x => x.ID));
            // The first load ever counts everything as read and seen.
            Assert.Equal(0, feed.NewItemCount);
            Assert.False(feed.IsAnyUnseen);

            // Adds a fourth item that is newer than the other three.
            Admin("PUT", Db + "medium_2_news4", News("Mars is close", "2026-12-01T18:00:00Z"));
            feed = Launch(4);
            // Only the added item counts as new.
            Assert.Equal(1, feed.NewItemCount);
            Assert.True(feed.IsAnyUnseen);
            var fresh = feed.NewItems.Single();
            Assert.Equal("news4", fresh.ShortID);
            // Marking it read clears NewItemCount, and marking it seen clears IsAnyUnseen. The
            // next launch shows that both were stored.
            feed.MarkAsRead(fresh);
            feed.MarkAsSeen(fresh);
            Assert.Equal(0, feed.NewItemCount);

            feed = Launch(4);
            Assert.Equal(0, feed.NewItemCount);
            Assert.False(feed.IsAnyUnseen);

            NewsFeedProvider.OpenUrl("self://object?name=Jupiter", "button", "news1");
            NewsFeedProvider.OpenUrl("http://news.example/leonids", "button", "news2");
            Assert.Equal(new[] { "skymap://object?name=Jupiter", "http://news.example/leonids" }, EngineLoop.OpenedUrls);
        }

        [Fact]
        public void ItemTextIsInTheActiveLanguageAndAnUnknownLanguageFallsBackToEnglish()
        {
            // The finally block sets the language back to English for the tests that follow.
            try
            {
                // In German the translated name is shown, and FormatOriginalName still gives the
                // English text.
                Localization.activeLanguage = "de";
                var item = Launch(3).Items[0];
                Assert.Equal("Jupiter so hell wie nie", item.FormatName());
                Assert.Equal("Jupiter at its brightest", item.FormatOriginalName());
                Assert.True(NewsFeedFormatter.IsTranslated(item));
                Assert.True(item.IsAutoTranslated());
                // The date format follows the language too, so this date and the one in the
                // fallback below differ in form.
                Assert.Equal("Nov. 28, 2026", item.FormatDate());

                // An unknown language code gives the English text with no translation flags.
                Localization.activeLanguage = "xx";
                item = Launch(3).Items[0];
                Assert.Equal("Jupiter at its brightest", item.FormatName());
                Assert.False(NewsFeedFormatter.IsTranslated(item));
                Assert.False(item.IsAutoTranslated());
                Assert.Equal("Nov 28, 2026", item.FormatDate());
            }
            finally
            {
                Localization.activeLanguage = "en";
            }
        }

        [Fact]
        public void AnUnchangedFeedIsNotDownloadedAgainAndTheCachedItemsStand()
        {
            Launch(3);
            // The second launch finds the cache from the first one.
            var feed = Launch(3);

            // Only the cached copy was read: the server answered that the feed has not changed.
            Assert.Equal(1, loads);
            // The last feed request carried an If-None-Match value.
            Assert.NotEqual(JsonValueKind.Null, FeedRequests().Last().GetProperty("if_none_match").ValueKind);
            Assert.Equal("Jupiter at its brightest", feed.Items[0].Name);
        }

        [Fact]
        public void ABrokenItemAndItemsOutsideTheFiltersAreLeftOutAndTheRestLoad()
        {
            // A news item with no _attachments, one for another app, and one whose timestamp is
            // not a date: the launch must leave out all three.
            Admin("PUT", Db + "medium_2_news4", "{\"type\": \"medium\", \"folders\": [\"news\"], \"data\": {\"timestamp\": \"2026-12-02T18:00:00Z\", \"name\": \"No attachments\"}}");
            Admin("PUT", Db + "medium_2_news5", News("Another app", "2026-12-03T18:00:00Z", "planets"));
            Admin("PUT", Db + "medium_2_news6", News("A bad timestamp", "not a date"));

            // The filters are the apps values let into the feed.
            var feed = Launch(3, new[] { "skymap", "android" });
            Assert.Equal(new[] { "news1", "news2", "news3" }, feed.Items.Select(x => x.ShortID));
        }

        [Fact]
        public void AnItemBeyondTheLimitIsLoadedByItsId()
        {
            // A limit of two loads only the first two items.
            var feed = Launch(2, limit: 2);
            bool done = false;
            feed.OnSingleItemRequestComplete += () => done = true;
            // Loading by short id adds the item to the end of Items, and
            // OnSingleItemRequestComplete reports that it is done.
            feed.Load("news3");
            Assert.True(Player.Program.RunUntil(() => done, 300));

            Assert.Equal(new[] { "news1", "news2", "news3" }, feed.Items.Select(x => x.ShortID));
        }
    }
}
