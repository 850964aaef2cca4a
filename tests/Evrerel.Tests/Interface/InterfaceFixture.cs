using System;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.StarWalk;
using Evrerel.Tests.Start;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evrerel.Tests.Interface
{
    /// <summary>
    /// The start's world (local server, fresh folders and PlayerPrefs, a reset engine), with the
    /// Sky scene as the player builds it and its UI root up.
    /// </summary>
    public class InterfaceFixture : StartFixture, IDisposable
    {
        public new void Dispose()
        {
            // The styles and the language are the process's; the next tests start from the day
            // mode and the device's language.
            Styles.Instance.CurrentModeTag = "normal";
            Localization.activeLanguage = "en";
            base.Dispose();
        }

        /// <summary>
        /// The Sky scene on a reset engine, run until its UI root has started; the first start's
        /// greeting counts as seen (no screen lies over the UI) unless the greeting is asked for.
        /// </summary>
        protected InterfaceScript StartSky(bool greeting = false)
        {
            EngineLoop.Reset();
            if (!greeting)
            {
                PlayerPrefs.SetInt("ShowTutorialRED", 0);
                PlayerPrefs.SetInt("ShowTutorialCustom", 0);
            }
            SkyCore.interfaceScript = null;
            // The menu builder keeps its prefab copies for the whole process; the reset engine has
            // destroyed them.
            typeof(MenuBuilder).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SceneManager.SceneBuilder = Player.SkyScene.Build;
            SceneManager.LoadScene("Sky");
            Player.Program.RunUntil(() => SkyCore.interfaceScript != null, 10);
            Run(2);
            return SkyCore.interfaceScript;
        }

        protected static void Run(int frames)
        {
            Player.Program.RunUntil(null, frames);
        }

        /// <summary>
        /// A finger down and up on the control's centre, then frames for the panels to settle.
        /// </summary>
        protected static void Tap(Control control)
        {
            InputSimulator.BeginTouch(0, control.position + new Vector2(Screen.width, Screen.height) / 2);
            Run(1);
            InputSimulator.EndTouch(0);
            Run(15);
        }

        /// <summary>
        /// The shown row of an open list with this text.
        /// </summary>
        protected static ListItem Row(string text)
        {
            return SkyCore.interfaceScript.GetComponentsInChildren<ListItem>().FirstOrDefault(row => row.GetChild<SpriteText>("Text").Text == text);
        }
    }
}
