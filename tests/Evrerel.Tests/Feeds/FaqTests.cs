/*
 * Checks that the menu's FAQ tab shows questions and answers from the FAQ file the app downloads,
 * and that it falls back to the FAQ shipped with the app when the server has no file or sends one
 * that is not a JSON object. The constructor clears the provider's static folder field through
 * reflection so that each test starts without it. Each test first changes the test server's file
 * through Admin, then opens the FAQ tab through the menu and reads the label of every row.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    /// <summary>
    /// Uses StartSky, Run, Tap, Row and Admin from the interface fixture to drive the app and its
    /// test server.
    /// </summary>
    public class FaqTests : Interface.InterfaceFixture
    {
        public FaqTests()
        {
            // The FAQ folder is kept for the process: each test's goes under its own cache folder.
            typeof(FAQProvider).GetField("_faqDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Starts the sky screen, lets 30 frames run, taps the menu button and then the FAQ row,
        /// and returns the Text label of every ListItem in the HELP_FAQ tab.
        /// </summary>
        string[] OpenFaq()
        {
            var ui = StartSky();
            Run(30);
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("FAQ"));
            // Single throws unless exactly one tab is named HELP_FAQ, so a missing tab fails here
            // rather than giving an empty list.
            var tab = ui.GetComponentsInChildren<NewMenuTab>().Single(t => t.name == "HELP_FAQ");
            // The true argument also collects inactive rows, so rows that are hidden at the time
            // still count.
            return tab.GetComponentsInChildren<ListItem>(true).Select(row => row.GetChild<SpriteText>("Text").Text).ToArray();
        }

        [Fact]
        public void FaqItemsComeFromTheDownloadedFile()
        {
            var rows = OpenFaq();

            // A question row, then its answer row, for each of the server's six questions.
            Assert.Equal(12, rows.Length);
            // FAQItemsCount counts the questions, which is half of the twelve rows.
            Assert.Equal(6, FAQProvider.FAQItemsCount);
            // Contains, not Equal: the check passes if the label holds the question or answer text
            // among other text.
            Assert.Contains("How do I set my location?", rows[2]);
            Assert.Contains("Why can I not see a satellite that should be passing?", rows[5]);
            Assert.Contains("Open the menu and choose Location.", rows[8]);
        }

        [Fact]
        public void TheShippedFaqStandsWhenTheServerHasNone()
        {
            // Removes the FAQ file from the test server, so the download finds nothing.
            Admin("DELETE", "/_test/file/static.faqhost.example/FAQ/faq.json");
            var rows = OpenFaq();

            // Ten rows come from the shipped FAQ, against the twelve rows from the server's file.
            Assert.Equal(10, rows.Length);
            Assert.Contains("How do I find an object in the sky?", rows[0]);
        }

        [Fact]
        public void ABrokenDownloadFallsBackToTheShippedFaq()
        {
            // Serves a JSON array where the provider expects an object.
            Admin("PUT", "/_test/file/static.faqhost.example/FAQ/faq.json", "[\"not\", \"an object\"]");
            var rows = OpenFaq();

            Assert.Equal(10, rows.Length);
            // The broken file is still written to the FAQ folder under the temporary cache path,
            // as its leading bracket shows, but the rows come from the shipped FAQ.
            Assert.StartsWith("[", File.ReadAllText(Path.Combine(Application.temporaryCachePath, "FAQ", "faq.json")));
        }
    }
}
