using Evrerel.MathLib;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Interface
{
    public class ZenithNadirTests : InterfaceFixture
    {
        // The interface marks the zenith once the view is lifted past it, at the screen's centre
        // for a view straight up; the nadir, behind the viewer then, is not drawn, and the other
        // way round for a view straight down.
        [Fact]
        public void TheZenithIsMarkedLookingUpAndTheNadirLookingDown()
        {
            var ui = StartSky();
            var zenith = ui.GetChild<ZenithNadir>("Zenith").GetChild<Evrerel.Interface.Sprite>("Sprite");
            var nadir = ui.GetChild<ZenithNadir>("Nadir").GetChild<Evrerel.Interface.Sprite>("Sprite");
            Assert.False(zenith.gameObject.activeSelf);

            Vector3D up = SkyCore.navigator.Up();
            SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(up, SkyCore.navigator.NorthPolePosition());
            Run(1);
            Assert.True(zenith.gameObject.activeSelf);
            Assert.True(zenith.alpha > 0);
            Assert.InRange(zenith.transform.position.x, -1f, 1f);
            Assert.InRange(zenith.transform.position.y, -1f, 1f);
            Assert.False(nadir.gameObject.activeSelf);
            Assert.InRange(zenith.transform.rotation.eulerAngles.z, 170f, 190f);

            // Straight down the nadir is marked, turned as the zenith is with its down side to the pole.
            SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(-up, SkyCore.navigator.NorthPolePosition());
            Run(1);
            Assert.True(nadir.gameObject.activeSelf);
            Assert.InRange(nadir.transform.rotation.eulerAngles.z, 170f, 190f);
        }
    }
}
