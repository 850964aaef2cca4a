/*
 * Builds SearchIndex instances from SearchItem objects, either every object in the sky or
 * hand-made items. The tests check how FindExactSubsting matches and orders hits and how
 * FindMinDiff finds near misses. Item sets the flags an item needs to be found, and Find turns the
 * ref-list call into a returned list.
 */
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;
using Xunit;

namespace Evrerel.Tests.Search
{
    /// <summary>
    /// The search index over the sky's objects (their titles and search texts, as the search
    /// items carry them) and its ranking rules.
    /// </summary>
    public class SearchIndexTests : Sky.SkyFixture
    {
        static SearchItem Item(string displayName, params string[] texts)
        {
            // Both flags start true, so a test turns one off to see that item left out.
            return new SearchItem { displayName = displayName, searchTexts = texts.ToList(), isSelectable = true, isSearchable = true };
        }

        static List<SearchItem> Find(SearchIndex index, string query)
        {
            var result = new List<SearchItem>();
            // A fresh list is passed on every call, so hits from earlier queries never mix in.
            index.FindExactSubsting(query, ref result);
            return result;
        }

        [Fact]
        public void TheSkysObjectsAreFoundByNameAndCatalogueTagWhateverTheCaseAndSeparators()
        {
            OpenSky();
            var index = new SearchIndex();
            // Every object of every type is indexed with its title and search texts, and the
            // object itself in optionalParam so each hit can be identified.
            foreach (var obj in Objects.Instance.map.Values.SelectMany(x => x))
                index.AddItem(new SearchItem { displayName = obj.Title, searchTexts = obj.Search, isSelectable = true, isSearchable = true, optionalParam = obj });

            Assert.Equal("Mars", ((SkyObject)Find(index, "mars")[0].optionalParam).tag);
            Assert.Equal("hip32349", ((SkyObject)Find(index, "SIRIUS")[0].optionalParam).tag);
            // Case, spaces and hyphens are ignored, so all three spellings find the same object.
            foreach (var query in new[] { "m31", "M 31", "M-31" })
                Assert.Equal("M31", ((SkyObject)Find(index, query)[0].optionalParam).tag);
            Assert.Contains(Find(index, "orion"), x => ((SkyObject)x.optionalParam).tag == "Orion");
            // An empty query returns nothing rather than everything.
            Assert.Empty(Find(index, ""));
            Assert.Empty(Find(index, "zzqx"));
            // A match that starts on the letter where a first try failed: "lux" after "ll".
            Assert.Contains(Find(index, "lux"), x => ((SkyObject)x.optionalParam).Title == "Pollux");
            // An empty index returns an empty list.
            Assert.Empty(Find(new SearchIndex(), "mars"));
        }

        [Fact]
        public void TitlesOutrankSearchTextsWordStartsOutrankInnerMatchesAndTiesKeepIndexingOrder()
        {
            var index = new SearchIndex();
            var inner = Item("Canova");
            var text = Item("X", "nova");
            var title = Item("Nova Star");
            var later = Item("Nova Cluster");
            var hidden = Item("Nova Hidden");
            hidden.isSearchable = false;
            var notSelectable = Item("Nova Group");
            notSelectable.isSelectable = false;
            foreach (var item in new[] { inner, text, title, later, hidden, notSelectable })
                index.AddItem(item);

            // Word-start title matches come first, in adding order, then the inner title match,
            // then the search-text-only match. The unsearchable and unselectable items are left
            // out.
            Assert.Equal(new[] { title, later, inner, text }, Find(index, "NOVA"));
            // A higher priority wins a tie.
            later.Priority = 1;
            // The new index holds only the two word-start titles, so priority is the only
            // difference between them.
            var again = new SearchIndex();
            foreach (var item in new[] { title, later })
                again.AddItem(item);
            Assert.Equal(new[] { later, title }, Find(again, "nova"));
        }

        [Fact]
        public void TheIndexToleratesTyposByEditDistance()
        {
            var index = new SearchIndex();
            var sirius = Item("Sirius");
            var mars = Item("Mars");
            index.AddItem(sirius);
            index.AddItem(mars);
            var result = new List<SearchItem>();
            // "sirus" is one letter short of Sirius, and "msrs" has one letter changed from Mars.
            index.FindMinDiff("sirus", ref result);
            Assert.Equal(sirius, result[0]);
            index.FindMinDiff("msrs", ref result);
            Assert.Equal(mars, result[0]);
        }
    }
}
