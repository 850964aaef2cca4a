using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Sky
{
    /// <summary>
    /// Through the player: a tap on the sky that no control takes goes to the scene's selection,
    /// which picks the object under it from the viewer's projection.
    /// </summary>
    public class SelectionTests : SkyFixture
    {
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        static SkyViewerScript Viewer
        {
            get { return SkyCore.skyViewer; }
        }

        // Where the object stands on the screen, in pixels from the bottom left.
        static Vector2 ScreenPoint(SkyObject obj)
        {
            var direction = obj.GetDirection(Viewer);
            var p = Viewer.WorldToScreenCenteredPoint(ref direction);
            return new Vector2((float)p.x + Screen.width / 2f, (float)p.y + Screen.height / 2f);
        }

        // Turns the viewer (10 degrees wide) so that the object stands x pixels right of the
        // screen's middle.
        static void Look(SkyObject obj, float x = 0)
        {
            Viewer.UniversalFieldOfView = 10;
            var under = new Vector3D(x * Viewer.Tan / (Screen.height / 2.0), 0, 1);
            Viewer.Rotation = QuaternionD.LookRotation(obj.GetDirection(Viewer), SkyCore.navigator.Up()) * QuaternionD.Inverse(QuaternionD.LookRotation(under, Vector3D.up));
            Player.Program.RunUntil(null, 1);
        }

        static void Tap(Vector2 point)
        {
            InputSimulator.BeginTouch(0, point);
            Player.Program.RunUntil(null, 1);
            InputSimulator.EndTouch(0);
            Player.Program.RunUntil(null, 10);
        }

        [Fact]
        public void ATapOnAPlanetOrABrightStarSelectsItThePlanetWithItsTrajectoryAndATapOnEmptySkyClears()
        {
            OpenSky(Feb25);
            var venus = Find("Venus");
            Look(venus);
            Tap(ScreenPoint(venus) + new Vector2(3, -3));
            Assert.Same(venus, SkyCore.selection.SelectedObject);
            var trajectory = GameObject.Find("Sky/Trajectories/Trajectory Venus");
            Assert.True(trajectory.activeSelf);
            Assert.True(trajectory.GetComponent<MeshFilter>().mesh.vertexCount > 0);
            Assert.True(GameObject.Find("Interface/Selection/Mark").activeSelf);

            var sirius = Find("hip32349");
            Look(sirius);
            Tap(ScreenPoint(sirius) + new Vector2(10, -10));
            Assert.Same(sirius, SkyCore.selection.SelectedObject);
            // The planet's trajectory fades out and goes.
            Assert.True(Player.Program.RunUntil(() => TrajectoryManager.Instance.GetTrajectory(venus.TrajectoryObject, Viewer) == null, 300));

            Tap(ScreenPoint(sirius) + new Vector2(300, -300));
            Assert.Null(SkyCore.selection.SelectedObject);
        }

        [Fact]
        public void AMoonIsPickedOnlyOnceItsOrbitStandsApartFromItsPlanetOnTheScreen()
        {
            OpenSky(Feb25);
            var jupiter = Find("Jupiter");
            var ganymede = Find("Ganymede");
            Look(jupiter);
            // At the start's wide view the moon stands on the planet's disc: the tap is the planet's.
            Viewer.UniversalFieldOfView = 60;
            Player.Program.RunUntil(null, 1);
            Tap(ScreenPoint(ganymede));
            Assert.Same(jupiter, SkyCore.selection.SelectedObject);

            Viewer.UniversalFieldOfView = 1;
            Player.Program.RunUntil(null, 1);
            Tap(ScreenPoint(ganymede));
            Assert.Same(ganymede, SkyCore.selection.SelectedObject);
        }

        [Fact]
        public void AStarJustPastTheScreensEdgeIsNotPickedByATapAtTheEdgeWhileOneJustInsideIs()
        {
            OpenSky(Feb25);
            var sirius = Find("hip32349");
            var edge = new Vector2(Screen.width - 1, Screen.height / 2f);

            Look(sirius, Screen.width / 2f + 6);
            Assert.InRange(ScreenPoint(sirius).x - Screen.width, 5.5f, 6.5f);
            Tap(edge);
            Assert.Null(SkyCore.selection.SelectedObject);

            Look(sirius, Screen.width / 2f - 6);
            Tap(edge);
            Assert.Same(sirius, SkyCore.selection.SelectedObject);
        }
    }
}
