/*
 * Tests the atlas data from both ends: LocationConverter turns a planet's CSV into feature and
 * category binaries, and AtlasProvider loads a planet and serves its sections, items and search
 * results. xUnit builds a new instance for every test, so the constructor's resets run before each
 * one, even though the provider is reached through the static Instance. The converter tests work
 * in a fresh temporary folder, so the shipped files are only read and compared.
 */
using System.IO;
using Evrerel.Sky.Atlas;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Atlas
{
    public class AtlasTests
    {
        public AtlasTests()
        {
            EngineLoop.Reset();
            SdkStandIns.StandIns.ResetAll();
        }

        [Fact]
        public void AtlasLoadsAPlanetAndItsSearchFindsAFeatureByAWordStart()
        {
            var provider = AtlasProvider.Instance;
            provider.LoadAtlasForPlanet("Moon", 0.2727f);
            Assert.Equal(53, provider.CurrentAtlas.FeatureDataCount);
            Assert.Equal(9, provider.GetSectionsCount(0));
            Assert.Equal("Craters", provider.GetAtlasSection(0).Title);

            // Lower-case "tranq" finds "Mare Tranquillitatis" at the start of its second word, so
            // the match ignores case and is not tied to the first word.
            provider.UpdateSearchResults("tranq");
            Assert.True(provider.SearchMode);
            // In search mode, section 0 holds the hits.
            Assert.Equal(1, provider.GetItemsCount(0));
            FeatureData mare = provider.GetFeatureData(0, 0);
            Assert.Equal("Mare Tranquillitatis", mare.name);
            // Latitude is checked to three decimals. The draw size asserted below is 876 / 1737 =
            // 0.5043, which rounds to 0.50 at two decimals.
            Assert.Equal(8.35f, mare.lat, 3);
            // 876 km on a 1737 km radius.
            Assert.Equal(0.504f, mare.drawSize, 2);
        }

        [Fact]
        public void SearchMatchesOnlyAtAWordStartAndAnEmptyTextLeavesSearchMode()
        {
            var provider = AtlasProvider.Instance;
            provider.LoadAtlasForPlanet("mars", 0.532f);
            provider.UpdateSearchResults("mons");
            Assert.Equal(6, provider.GetItemsCount(0));
            // "ympus" sits inside "Olympus" but not at a word start, so it gives no hits.
            provider.UpdateSearchResults("ympus");
            Assert.Equal(0, provider.GetItemsCount(0));
            provider.UpdateSearchResults(string.Empty);
            Assert.False(provider.SearchMode);
            // Clearing the text brings back one section per category.
            Assert.Equal(provider.CurrentAtlas.CategoriesCount, provider.GetSectionsCount(0));
        }

        [Fact]
        public void ShippedBinariesAreTheConverterOutputOfTheCsv()
        {
            // A random folder name keeps runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "atlas-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string atlas = Path.Combine(Application.streamingAssetsPath, "Atlas");
            foreach (string planet in new[] { "moon", "mars" })
            {
                File.Copy(Path.Combine(atlas, planet + ".csv"), Path.Combine(dir, planet + ".csv"));
                // The converter takes the path without an extension. It reads planet.csv and
                // writes planet_features.bin and planet_categories.bin beside it, and these must
                // match the shipped binaries byte for byte.
                LocationConverter.ConvertDataTextToBinary(Path.Combine(dir, planet));
                foreach (string suffix in new[] { "_features.bin", "_categories.bin" })
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(atlas, planet + suffix)), File.ReadAllBytes(Path.Combine(dir, planet + suffix)));
                }
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ConverterDropsUnapprovedSmallSurfaceAndLetteredFeatures()
        {
            string dir = Path.Combine(Path.GetTempPath(), "atlas-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // Every row ends with the same filler columns, so only the first seven fields differ
            // between rows.
            string tail = ",\"x\",\"u\",\n";
            File.WriteAllText(Path.Combine(dir, "test.csv"), "10\n"
                + "\"Tycho\",85.3,-43.31,-11.36,\"Crater, craters\",AA,\"Approved\"" + tail
                + "\"Tycho A\",29,-39.9,-12.1,\"Crater, craters\",AA,\"Approved\"" + tail
                + "\"Tiny\",5,1,1,\"Crater, craters\",AA,\"Approved\"" + tail
                + "\"Proposed\",50,1,1,\"Crater, craters\",AA,\"Dropped\"" + tail
                + "\"Apollo\",50,1,1,\"Satellite Feature\",SF,\"Approved\"" + tail
                + "\"Mare Imbrium\",1145.5,34.72,-14.91,\"Mare, maria\",ME,\"Approved\"" + tail);
            FeatureData[] features;
            Category[] categories;
            LocationConverter.LoadDataText(Path.Combine(dir, "test.csv"), out features, out categories);
            // Of the six rows, only Tycho and Mare Imbrium are expected back. Tycho A is lettered,
            // Tiny is 5 across, Proposed is not Approved, and Apollo is a satellite feature.
            Assert.Equal(new[] { "Tycho", "Mare Imbrium" }, System.Array.ConvertAll(features, f => f.name));
            // Category names come from the plural after the comma, capitalised: "Crater, craters"
            // becomes Craters and "Mare, maria" becomes Maria.
            Assert.Equal(new[] { "Craters", "Maria" }, System.Array.ConvertAll(categories, c => c.name));
            // Mare Imbrium's kind, 1, equals Maria's index in the categories checked above.
            Assert.Equal(1, features[1].kind);
            Directory.Delete(dir, true);
        }
    }
}
