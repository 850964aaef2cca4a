/*
 * Menu tests. A setting switched in the menu is saved and read back after the app quits and starts
 * again. The link, FAQ and language rows reach their targets. The rate row sends the stars tapped
 * on it as a feedback e-mail. An unknown item type stops the menu from being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Interface
{
    public class MenuTests : InterfaceFixture
    {
        [Fact]
        public void SettingChangedInTheMenuIsSavedAndReadBackOnTheNextStart()
        {
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("Settings"));
            Assert.True(States.isConstellationLinesVisible);
            Tap(Row("Constellation lines").GetComponentInChildren<Switcher>());
            Assert.False(States.isConstellationLinesVisible);
            // Quit saves the settings.
            EngineLoop.Quit();

            // The flag is set back to true in memory, so reading false after the restart shows
            // that the value came from saved storage.
            States.isConstellationLinesVisible = true;
            StartSky();
            Assert.False(States.isConstellationLinesVisible);
        }

        [Fact]
        public void LinkFaqAndLanguageItemsReachTheirTargets()
        {
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));
            // The first ListItemSimple row is the link row, and tapping it opens the site's URL.
            Tap(ui.GetComponentsInChildren<ListItem>().First(row => row.name.StartsWith("ListItemSimple")));
            Assert.Contains("https://www.evrerel.example/", EngineLoop.OpenedUrls);

            Tap(Row("FAQ"));
            Assert.Equal("HELP_FAQ", ui.GetComponentInChildren<NewMenuTab>().name);

            // PerformAction opens Settings without tapping through the menu, and 15 frames let it
            // open.
            ui.PerformAction("OpenItem", "SETTINGS");
            Run(15);
            // The language row is found by its localised label, so the lookup works in any active
            // language.
            Tap(Row(ui.GetString("Language")));
            Tap(Row("Deutsch"));
            Assert.Equal("de", Localization.activeLanguage);
        }

        [Fact]
        public void TheMenusRateRowSendsTheStarsTappedOnItAsFeedback()
        {
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));
            var rate = Row("Please rate the app.");
            // star2 gives three stars of five, so the stars are numbered from star0.
            Tap(rate.GetChildRecursively<CheckBox>("star2"));
            Tap(rate.GetChildRecursively<Button>("ButtonSubmit"));
            // Three stars of five: the feedback e-mail, not the market.
            var mail = SdkStandIns.Android.SharingPluginStandIn.Shared.Single();
            Assert.EndsWith("(3/5)", mail.Subject);
            Assert.Equal("support@helpdesk.example", mail.Recipient);
        }

        [Fact]
        public void UnknownItemTypeStopsTheMenuBuild()
        {
            // CreateItem throws an InvalidOperationException whose message names the unknown type.
            var error = Assert.Throws<InvalidOperationException>(() => MenuUtils.CreateItem(new Dictionary<string, object> { { "type", "gauge" } }));
            Assert.Contains("gauge", error.Message);
        }
    }
}
