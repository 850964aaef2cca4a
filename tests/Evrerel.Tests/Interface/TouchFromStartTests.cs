/*
 * Drives the whole program by simulated touch from its first launch. It waits for the tutorial and
 * skips it with a tap on its skip button. Taps then land on screen points or on controls, and the
 * tests check that the selection, the info view, the location list and its alert answer to what
 * lies on top. Every tap is a touch begin and end with program runs between them, so input passes
 * through the program's own loop. Afterwards the shared state in SkyCore, InfoState and the time
 * manager is read to confirm the result.
 */
using System;
using System.IO;
using System.Linq;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Interface
{
    /// <summary>
    /// The program started as the player starts it, its first-start tutorial skipped by touch, then
    /// used by touch alone: each tap reaches what the user sees on top.
    /// </summary>
    public class TouchFromStartTests : Sky.SkyFixture
    {
        /// <summary>
        /// The touch is held for one run and then lifted. Fifteen more runs let the reaction settle
        /// before the caller asserts on it.
        /// </summary>
        static void Tap(Vector2 point)
        {
            InputSimulator.BeginTouch(0, point);
            Player.Program.RunUntil(null, 1);
            InputSimulator.EndTouch(0);
            Player.Program.RunUntil(null, 15);
        }

        static void Tap(Control control)
        {
            // Control positions are measured from the screen centre, so half the screen size is
            // added to get touch pixels: on a 1080 by 1920 screen, a control at (0, 0) is tapped
            // at (540, 960).
            Tap(control.position + new Vector2(Screen.width, Screen.height) / 2);
        }

        static InterfaceScript StartByTouch()
        {
            // Runs until the tutorial view exists and reports itself opened, within a limit of
            // 900. The null-conditional keeps the condition false while the view is not yet
            // created.
            Player.Program.Launch(() => UnityEngine.Object.FindObjectOfType<TutorialView>()?.IsOpened ?? false, 900);
            Tap(UnityEngine.Object.FindObjectOfType<TutorialView>().GetChild<Button>("SkipButton"));
            // The sky counts as ready once SkyCore.solar is set. The interface script returned is
            // the root the tests search for controls.
            Assert.True(Player.Program.RunUntil(() => SkyCore.solar != null, 60));
            return SkyCore.interfaceScript;
        }

        [Fact]
        public void TheInfoButtonOpensTheInfoOfThePlanetSelectedByATapWithNoExceptionLogged()
        {
            // Console.Error goes to a buffer for the whole test, so any exception logged during
            // the UI steps can be checked at the end. The finally block restores it even when an
            // assertion throws.
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                var ui = StartByTouch();
                // 2023 February 24, 21h UT: Mars high in the evening, at the start's wide view.
                StarWalkTimeManager.Instance.JD = 2460000.375;
                // With NowMode off, the Julian day just set is kept instead of following the
                // clock.
                StarWalkTimeManager.Instance.NowMode = false;
                Player.Program.RunUntil(null, 2);
                var mars = Find("Mars");
                var viewer = SkyCore.skyViewer;
                // Aiming the viewer straight at Mars puts the planet at the screen centre, so the
                // tap lands on it whatever the start view was.
                viewer.Rotation = QuaternionD.LookRotation(mars.GetDirection(viewer), SkyCore.navigator.Up());
                Player.Program.RunUntil(null, 1);
                // The direction is read again after a run with the new rotation applied.
                var direction = mars.GetDirection(viewer);
                // The result is relative to the screen centre, so half the screen size is added on
                // the next line, as in Tap(Control).
                var p = viewer.WorldToScreenCenteredPoint(ref direction);
                Tap(new Vector2((float)p.x + Screen.width / 2f, (float)p.y + Screen.height / 2f));
                Assert.Same(mars, SkyCore.selection.SelectedObject);
                Assert.NotNull(GameObject.Find("Interface/Selection/Mark"));

                var button = ui.GetComponentsInChildren<DynamicButton>().First(b => b.name == "InfoButton");
                // The info button fades in and takes the selected object's name. Waiting for full
                // alpha and the caption Mars means the tap reaches a fully shown button.
                Assert.True(Player.Program.RunUntil(() => button.alpha == 1 && button.Caption.Text == "Mars", 120));
                Tap(button);
                Assert.True(Player.Program.RunUntil(() => InfoState.isInfoMode, 120));
                var view = ui.GetComponentInChildren<InfoView>();
                Assert.True(view.IsOpened);
                Assert.Same(mars, InfoState.skyObject);
                // A drag beside the screen's controls turns the planet, two fingers spread apart
                // zoom in on it.
                var centre = new Vector2(Screen.width, Screen.height) / 2;
                var rotation = SkyCore.skyViewer.Rotation;
                Swipe(new[] { centre }, new[] { centre + new Vector2(300, 0) });
                // The quaternion angle is in radians, so it is converted before checking that a
                // 300-pixel drag turned the view between 10 and 180 degrees.
                Assert.InRange(QuaternionD.Angle(rotation, SkyCore.skyViewer.Rotation) * MathEx.rad2deg, 10, 180);
                var fov = SkyCore.skyViewer.UniversalFieldOfView;
                // Two touches 200 pixels apart spread to 600 apart, a pinch-out, which must narrow
                // the field of view.
                Swipe(new[] { centre - new Vector2(100, 0), centre + new Vector2(100, 0) }, new[] { centre - new Vector2(300, 0), centre + new Vector2(300, 0) });
                Assert.True(SkyCore.skyViewer.UniversalFieldOfView < fov);
                // Back closes it; the info state is the process's.
                Tap(view.transform.Find("NavigationBar/BackButton").GetComponent<Button>());
                // Both the mode flag and the shared object must be cleared; leaving either set
                // would carry over to other tests in this process.
                Assert.True(Player.Program.RunUntil(() => !InfoState.isInfoMode && InfoState.skyObject == null, 120));
            }
            finally
            {
                Console.SetError(stderr);
            }
            // This check comes after the console is restored, so a failure here does not leave
            // Console.Error redirected.
            Assert.DoesNotContain("Exception", log.ToString());
        }

        [Fact]
        public void AnAlertsOkClosesItAndTheCityRowUnderItIsNotPicked()
        {
            // The location permission is set to be refused, so choosing the current place leads to
            // an alert instead of a fix.
            EngineSettings.Set("deniedPermissions", "ACCESS_FINE_LOCATION");
            var ui = StartByTouch();
            ui.PerformAction("OpenLocation", null);
            Player.Program.RunUntil(null, 15);
            var observer = SkyCore.navigator.GetObserver();
            // The current place is kept so the test can show that the tap on OK did not fall
            // through to a city row and change it.
            var place = observer.CurrentLocation;
            var panel = ui.GetComponentInChildren<Evrerel.Interface.Menu.LocationListPanel>();

            // The denied place asks for an alert over the city list.
            Tap(ui.GetComponentsInChildren<ListItem>().First(row => row.GetChild<SpriteText>("Text").Text == "Current Location"));
            var alert = ui.AlertManager.Ok;
            Assert.True(alert.IsOpened);
            Tap(alert.buttonOk);

            Assert.False(ui.AlertManager.IsAlertOpened);
            Assert.True(alert.IsClosed);
            // The observer still has the same instance, so no row under the OK button was picked
            // by that tap.
            Assert.Same(place, observer.CurrentLocation);
            // The list stays open behind the closed alert.
            Assert.True(panel.IsOpened);
        }
    }
}
