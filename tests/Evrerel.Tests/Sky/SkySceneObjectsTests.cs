/*
 * Opens the Sky scene at the fixed moment Feb25 and checks what the viewer sees. The 110 deep-sky
 * objects must lie along their direction vectors and be shown once the store item is bought. A
 * solar body must be visible while it is in the view, or while the info screen holds it.
 */
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Sky
{
    /// <summary>
    /// On the Sky scene: the deep-sky objects of "Sky/DeepSpaceObjects" and the bodies of
    /// "Sky/Solar" as the viewer sees them.
    /// </summary>
    public class SkySceneObjectsTests : SkyFixture
    {
        const double Feb25 = 2460000.5;

        [Fact]
        public void DeepSkyObjectsStandInTheirDirectionsAndAreShownOnceTheStoreItemIsBought()
        {
            OpenSky(Feb25);
            var script = GameObject.Find("Sky/DeepSpaceObjects").GetComponent<DSOScript>();
            Assert.Equal(110, script.gameObjects.Count);
            var m31 = (DeepSpaceObject)Find("M31");
            // The angle in radians times rad2deg must be within 0.01 degrees, so M31's game object
            // lies along its direction.
            Assert.InRange(Vector3D.Angle(script.gameObjects[m31].transform.localPosition, m31.direction) * MathEx.rad2deg, 0, 0.01);

            var entry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.DSO");
            Assert.False(script.IsBought);
            BillingStandIn.PaidForTests = true;
            entry.PerformBasicAction();
            Assert.True(Player.Program.RunUntil(() => script.IsBought, 300));
        }

        [Fact]
        public void BodiesAreVisibleInTheViewOrWhileTheInfoScreenShowsThem()
        {
            OpenSky(Feb25);
            bool done = false;
            // Turns the camera to Mars, and the callback marks the end of the move.
            SkyCore.skyViewer.SetObserverCamera(Find("Mars"), 1, () => done = true);
            Assert.True(Player.Program.RunUntil(() => done, 300));
            // One more run lets visibility update after the move.
            Player.Program.RunUntil(null, 1);
            var bodies = SkyCore.solar.gameObjects;
            Assert.True(bodies.Find(x => x.solarObject.tag == "Mars").IsVisible);
            var sun = bodies.Find(x => x.solarObject.tag == "Sun");
            // The Sun lies outside this view, so it is not visible.
            Assert.False(sun.IsVisible);

            // Holding the Sun in InfoState makes it visible although it is out of view. The flag
            // is read before InfoState is cleared and asserted after, so the state is cleared even
            // if the assert fails.
            InfoState.skyObject = Objects.sun;
            Player.Program.RunUntil(null, 1);
            bool busySunVisible = sun.IsVisible;
            InfoState.skyObject = null;
            Assert.True(busySunVisible);
        }
    }
}
