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
            Tap(Row("SETTINGS"));
            Assert.True(States.isConstellationLinesVisible);
            Tap(Row("SETTINGS_CONSTELLATION_LINES").GetComponentInChildren<Switcher>());
            Assert.False(States.isConstellationLinesVisible);
            EngineLoop.Quit();

            States.isConstellationLinesVisible = true;
            StartSky();
            Assert.False(States.isConstellationLinesVisible);
        }

        [Fact]
        public void LinkFaqAndLanguageItemsReachTheirTargets()
        {
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(ui.GetComponentsInChildren<ListItem>().First(row => row.name.StartsWith("ListItemSimple")));
            Assert.Contains("https://www.evrerel.example/", EngineLoop.OpenedUrls);

            Tap(Row("HELP_FAQ"));
            Assert.Equal("HELP_FAQ", ui.GetComponentInChildren<NewMenuTab>().name);

            ui.PerformAction("OpenItem", "SETTINGS");
            Run(15);
            Tap(Row(ui.GetString("Language")));
            Tap(Row("LANGUAGE_de"));
            Assert.Equal("de", Localization.activeLanguage);
        }

        [Fact]
        public void UnknownItemTypeStopsTheMenuBuild()
        {
            var error = Assert.Throws<InvalidOperationException>(() => MenuUtils.CreateItem(new Dictionary<string, object> { { "type", "gauge" } }));
            Assert.Contains("gauge", error.Message);
        }
    }
}
