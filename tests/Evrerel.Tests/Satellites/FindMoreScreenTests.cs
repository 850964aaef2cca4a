/*
 * Drives the search screen through simulated touches and typing, checking that a satellite known
 * only to the server is missing after a typed name and appears once the load-more row is tapped.
 * The touch helper and the row lookup both read the live interface tree, so they must run after
 * the sky is open.
 */
using System.Linq;
using Evrerel.Interface;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Satellites
{
    /// <summary>
    /// Through the search screen: the load-more row (a wait wheel in its icon's place while
    /// the server answers) adds the server's satellites of the typed name.
    /// </summary>
    public class FindMoreScreenTests : Sky.SkyFixture
    {
        static void Tap(Control control)
        {
            // The touch point is the control's position plus half the screen size, so control
            // positions are taken as relative to the screen's centre. One frame between press and
            // release lets the tap register, and the 15 frames after let the screen respond.
            InputSimulator.BeginTouch(0, control.position + new Vector2(Screen.width, Screen.height) / 2);
            Player.Program.RunUntil(null, 1);
            InputSimulator.EndTouch(0);
            Player.Program.RunUntil(null, 15);
        }

        static ListItem Row(string text)
        {
            // Returns null when no row shows this text, which the test uses to tell that a
            // satellite is not listed yet.
            return SkyCore.interfaceScript.GetComponentsInChildren<ListItem>().FirstOrDefault(row => row.GetChild<SpriteText>("Text").Text == text);
        }

        [Fact]
        public void LoadMoreOnTheSearchScreenListsTheServersSatelliteOfTheTypedName()
        {
            // The search index is shared across the process, so it is emptied here to keep objects
            // from an earlier test out of the results.
            SearchIndex.Instance.Clear();
            OpenSky();
            SkyCore.interfaceScript.CloseAllPanelsAndPerformAction(() => { });
            Tap(SkyCore.interfaceScript.GetChild<Button>("SearchButton"));
            EditTextPluginStandIn.Find("EditField").TypeText("grace");
            Player.Program.RunUntil(null, 5);
            Assert.Null(Row("GRACE-FO 2"));

            Tap(Row("Load more satellites"));
            // RunUntil returns whether the condition came true within 300 frames, which leaves
            // time for the server's answer.
            Assert.True(Player.Program.RunUntil(() => Row("GRACE-FO 2") != null, 300));
        }
    }
}
