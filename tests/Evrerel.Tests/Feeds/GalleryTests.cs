/*
 * Tests the gallery provider and the info-view picture provider against the test server. They
 * cover tags, folders, media lists by object tag, loading a picture and a thumbnail at sizes
 * chosen for the screen, media with no files or no document, reuse of cached tags, and a broken
 * media document. GalleryProvider.Instance is a static singleton. It is cleared through reflection
 * in the constructor, and again partway through a test to stand for a restart of the app. Every
 * request is asynchronous: its callback sets a local, and Player.Program.RunUntil runs the engine
 * until a condition holds or its limit runs out. The tests assert on what RunUntil returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Service.Gallery;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    public class GalleryTests : Interface.InterfaceFixture
    {
        public GalleryTests()
        {
            // The provider is a plain static singleton: each test starts with an empty one.
            typeof(GalleryProvider).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void GalleryListsTagsFoldersMediaAndLoadsThePictureOfTheScreenSize()
        {
            var gallery = GalleryProvider.Instance;
            Dictionary<string, string> tags = null;
            List<GalleryFolderData> folders = null;
            List<string> media = null;
            Texture2D picture = null, thumb = null;
            gallery.RequestGalleryTags(t => tags = t);
            gallery.RequestGalleryFolders(f => folders = f);
            // InfoGalleryProvider sits over the gallery and answers media lists, textures and
            // media documents by tag or id.
            var pictures = new InfoGalleryProvider(gallery);
            pictures.MediaListByObjectTag("Moon", m => media = m);
            // The three requests are in flight together, and the wait ends only after every
            // callback has fired.
            Assert.True(Player.Program.RunUntil(() => tags != null && folders != null && media != null, 300));

            Assert.Equal("Saturn", tags["Saturn"]);
            Assert.Equal(new[] { "news", "skytonight", "Moon", "Saturn" }, folders.ConvertAll(f => f.name));
            Assert.Equal(new[] { "medium_2_moonfull", "medium_2_moonterminator" }, media);
            // Once the request with a callback has finished, the overload without a callback
            // returns the same list.
            Assert.Equal(media, pictures.MediaListByObjectTag("Moon"));

            // Both calls ask for the same id: false asks for the full picture and true for the
            // thumbnail, and each has its own callback.
            pictures.GetTextureByMediaId(media[0], false, (id, t) => picture = t);
            pictures.GetTextureByMediaId(media[0], true, (id, t) => thumb = t);
            Assert.True(Player.Program.RunUntil(() => picture != null && thumb != null, 300));
            // The screen is 1080x1920: the largest stored size that fits it, and for the thumb the
            // size whose short side is nearest the thumb's pixels.
            Assert.Equal(new Vector2(1920, 1080), new Vector2(picture.width, picture.height));
            Assert.Equal(new Vector2(640, 360), new Vector2(thumb.width, thumb.height));
            Assert.Equal("The full Moon", pictures.mediaData(media[0]).Name);
            // Name and CanBeShared come from the media document that the texture request fetched.
            Assert.True(pictures.mediaData(media[0]).CanBeShared);
        }

        [Fact]
        public void TheGalleryListShowsAFoldersThumbnailsOutsideTheInfoView()
        {
            var ui = StartSky();
            var pictures = new InfoGalleryProvider(GalleryProvider.Instance);
            List<string> media = null;
            pictures.MediaListByObjectTag("Moon", m => media = m);
            Assert.True(Player.Program.RunUntil(() => media != null, 300));

            // The list as the info view's gallery holds it, with its clipping panel, under the UI root.
            var go = new GameObject("GalleryList");
            // The object is inactive while its components are added, so in Unity the list's Awake
            // and OnEnable run only when it is activated below, after its anchor, clipping panel,
            // provider and ids are set.
            go.SetActive(false);
            go.transform.parent = ui.transform;
            var list = go.AddComponent<GalleryVList>();
            // BOTH_SIDE on both axes stretches the list over its parent, the UI root.
            list.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
            list.clippingPanel = new GameObject("ClippingPanel").AddComponent<ClippingPanel>();
            list.clippingPanel.transform.parent = go.transform;
            list.pictureProvider = pictures;
            list.galleryMediaIds = media;
            go.SetActive(true);
            GalleryPicture[] thumbs = null;
            // Waits until there are two thumbnails and both have loaded at 640x360. The assignment
            // inside the lambda keeps the last array for the checks that follow.
            Assert.True(Player.Program.RunUntil(() => (thumbs = go.GetComponentsInChildren<GalleryPicture>()).Length == 2 && thumbs.All(t => t.ImageSize == new Vector2(640, 360)), 300));

            // The thumbnails follow the order of the ids they were given.
            Assert.Equal(media, thumbs.Select(t => t.ImageId));
            // Rows of three 98-point thumbs on the phone's 360-point width (1080 pixels).
            Assert.Equal(3, list.PicsInRow);
        }

        [Fact]
        public void APictureWithNoFilesOrNoDocumentNeverLoadsAndTheDummyStands()
        {
            // No screen is started: only the providers and the test server take part.
            var pictures = new InfoGalleryProvider(GalleryProvider.Instance);
            int loaded = 0;
            // Both media fail in different ways: the sketch has a document but lists no sizes, and
            // the other id has no document on the server.
            pictures.GetTextureByMediaId("medium_2_saturnsketch", false, (id, t) => loaded++);
            pictures.GetTextureByMediaId("medium_2_nosuchpicture", false, (id, t) => loaded++);
            Player.Program.RunUntil(() => pictures.mediaData("medium_2_saturnsketch") != null, 300);
            // With a null condition RunUntil only runs 30 more frames, so a late callback would
            // have time to fire before the count is checked.
            Player.Program.RunUntil(null, 30);

            // Neither texture callback fired.
            Assert.Equal(0, loaded);
            Assert.Empty(pictures.mediaData("medium_2_saturnsketch").Sizes);
            Assert.Null(pictures.mediaData("medium_2_nosuchpicture"));
            // The dummy material for full pictures still has its placeholder texture, because no
            // texture replaced it.
            Assert.Equal("dummy_568", pictures.DummyMaterial(false).mainTexture.name);

            // Once the server holds the missing document, a new request loads it.
            Admin("PUT", "/_test/doc/couchdb.game-host.example/evrerel-gallery-v2/medium_2_nosuchpicture", "{\"type\": \"medium\", \"folders\": [\"Moon\"], \"data\": {\"name\": \"Found later\"}, \"_attachments\": {}}");
            MediaItem late = null;
            pictures.mediaData("medium_2_nosuchpicture", m => late = m);
            Assert.True(Player.Program.RunUntil(() => late != null, 300));
            Assert.Equal("Found later", late.Name);
        }

        [Fact]
        public void TagsAreReadFromTheCacheWhenTheServerHasNotChangedThemOrCannotBeReached()
        {
            Dictionary<string, string> tags = null;
            // The first request fills the cache from the server.
            GalleryProvider.Instance.RequestGalleryTags(t => tags = t);
            Assert.True(Player.Program.RunUntil(() => tags != null, 300));

            // Clearing the singleton stands for a restart. The new instance has the cached tags,
            // and it sends their ETag, which the log shows as an if_none_match value that begins
            // with an escaped quote.
            typeof(GalleryProvider).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            tags = null;
            GalleryProvider.Instance.RequestGalleryTags(t => tags = t);
            Assert.True(Player.Program.RunUntil(() => tags != null, 300));
            // All four tags are there even though the server did not send them again.
            Assert.Equal(4, tags.Count);
            Assert.Contains("\"if_none_match\":\"\\\"", Admin("GET", "/_test/log"));

            // With the server stopped, the tags can only come from the cache.
            Server.Stop();
            typeof(GalleryProvider).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            tags = null;
            GalleryProvider.Instance.RequestGalleryTags(t => tags = t);
            Assert.True(Player.Program.RunUntil(() => tags != null, 300));
            Assert.Equal("Moon", tags["Moon"]);
        }

        [Fact]
        public void ABrokenMediaDocumentGivesNoItemAndTheOthersStillLoad()
        {
            // Replaces the terminator's document with one that has no _attachments key.
            Admin("PUT", "/_test/doc/couchdb.game-host.example/evrerel-gallery-v2/medium_2_moonterminator", "{\"type\": \"medium\", \"folders\": [\"Moon\"], \"data\": {\"name\": \"no attachments key\"}}");
            var pictures = new InfoGalleryProvider(GalleryProvider.Instance);
            MediaItem broken = null, good = null;
            bool brokenDone = false;
            // The broken item's callback receives null, so brokenDone is needed to tell that the
            // callback fired at all.
            pictures.mediaData("medium_2_moonterminator", m => { broken = m; brokenDone = true; });
            pictures.mediaData("medium_2_moonfull", m => good = m);
            Assert.True(Player.Program.RunUntil(() => brokenDone && good != null, 300));

            Assert.Null(broken);
            // The good document still loads with its four sizes.
            Assert.Equal(4, good.Sizes.Length);
        }
    }
}
