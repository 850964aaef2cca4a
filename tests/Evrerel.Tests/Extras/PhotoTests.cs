using System.Linq;
using Evrerel.Interface;
using Evrerel.StarWalk;
using Evrerel.Tests.Interface;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Extras
{
    public class PhotoTests : InterfaceFixture
    {
        /// <summary>
        /// Includes inactive children, so a hidden control is still found. First throws when no
        /// child of type T has that name.
        /// </summary>
        static T Child<T>(Component root, string name) where T : Component
        {
            return root.GetComponentsInChildren<T>(true).First(c => c.name == name);
        }

        // The astrophoto screen drives the camera by its presets, shows their values, and
        // hands a captured picture to the gallery through Sharing.
        [Fact]
        public void AstrophotoPresetsDriveTheCameraAndCaptureGoesToTheGallery()
        {
            StartSky();
            SkyCore.interfaceScript.PerformAction("OpenAstrophoto", null);
            Run(20);
            var view = Object.FindObjectOfType<PhotoView>();
            var camera = CameraViewPluginStandIn.Instances.Last();
            Assert.True(view.IsOpened);
            Assert.True(camera.AutoMode);

            // The modes stand on the screen, and a tap picks one.
            var stars = view.GetComponentsInChildren<PhotoModeItem>().First(item => item.Text.Text == "Stars");
            // The item's x is measured from the screen centre, so adding half the width must give
            // a value between 0 and the width.
            Assert.InRange(stars.position.x + Screen.width / 2, 0, Screen.width);
            Tap(stars);
            // 200000000 ns is 0.2 s, which the exposure label shows as 1/5s.
            Assert.Equal(new object[] { false, 200, 200000000L }, new object[] { camera.AutoMode, camera.Iso, camera.Exposure });
            Assert.Equal("200", Child<SpriteText>(view, "IsoValue").Text);
            Assert.Equal("1/5s", Child<SpriteText>(view, "ExpValue").Text);

            view.GetComponentInChildren<PhotoModeControl>().SetSelectedMode(PhotoModeControl.Mode.Moon, false);
            // The Moon preset gives ISO 100 and 100000000 ns, that is 0.1 s.
            Assert.Equal(new object[] { 100, 100000000L }, new object[] { camera.Iso, camera.Exposure });

            var capture = Child<Button>(view, "CaptureButton");
            capture.OnButtonClick(capture);
            Run(5);
            // Single fails unless exactly one picture was shared.
            var saved = SharingPluginStandIn.Shared.Single();
            Assert.Equal("Gallery", saved.Mode);
            Assert.EndsWith("camera_still_1.png", saved.ImagePath);
            Assert.True(Child<Button>(view, "LastPhotoButton").gameObject.activeSelf);
        }

        // Only Manual mode hands the ruler's values to the camera.
        [Fact]
        public void RulersDriveTheCameraOnlyInManualMode()
        {
            StartSky();
            SkyCore.interfaceScript.PerformAction("OpenAstrophoto", null);
            Run(20);
            var view = Object.FindObjectOfType<PhotoView>();
            var camera = CameraViewPluginStandIn.Instances.Last();
            var iso = Child<PhotoParamControl>(view, "IsoControl");

            iso.SetSelectedValueIndex(1, false);
            Assert.Equal(400, camera.Iso);

            view.GetComponentInChildren<PhotoModeControl>().SetSelectedMode(PhotoModeControl.Mode.Manual, false);
            // Entering Manual turns auto mode off and sets ISO 200, whatever value was sent
            // before.
            Assert.Equal(new object[] { false, 200 }, new object[] { camera.AutoMode, camera.Iso });
            iso.SetSelectedValueIndex(4, false);
            // Index 4 must reach the camera and the label as the same value, 500.
            Assert.Equal(new object[] { 500, "500" }, new object[] { camera.Iso, Child<SpriteText>(view, "IsoValue").Text });
        }

        [Fact]
        public void ValuesAreFormattedAndSnappedToTheCameraRange()
        {
            // 1 / 0.004 = 250 gives "1/250". 2.4 s shows as a whole "2", zero gives an empty
            // string, and ISO 99.6 rounds to "100".
            Assert.Equal(new[] { "1/250", "2", "", "100" },
                new[] { PhotoViewUtils.FormatExposure(0.004f), PhotoViewUtils.FormatExposure(2.4f), PhotoViewUtils.FormatExposure(0f), PhotoViewUtils.FormatIso(99.6f) });
            // With a 30 to 400 range, the list starts at 50 and then steps by hundreds up to the
            // maximum, 400.
            Assert.Equal(new float[] { 50, 100, 200, 300, 400 }, PhotoViewUtils.ChooseIsoValues(new FloatRange(30, 400)));
            // The list runs from 2 s down through 1/2 to 1/10 in single steps, then doubles the
            // denominator. It stops at 1/640 because 1/1280 = 0.00078 is below the 0.001 minimum.
            Assert.Equal(new[] { "2", "1", "1/2", "1/3", "1/4", "1/5", "1/6", "1/7", "1/8", "1/9", "1/10", "1/20", "1/40", "1/80", "1/160", "1/320", "1/640" },
                PhotoViewUtils.FormatExposure(PhotoViewUtils.ChooseExposureValues(new FloatRange(0.001f, 2))));
            // 150 is equally far from 100 and 200, and the expected index is 1, the earlier one. A
            // null list gives null, not an index.
            Assert.Equal(1, PhotoViewUtils.FindIndexForNearest(150, new float[] { 50, 100, 200 }));
            Assert.Null(PhotoViewUtils.FindIndexForNearest(150, null));
        }

        // The spotter's arrow turns with the compass heading the sensors give.
        [Fact]
        public void SpotterArrowFollowsTheCompassHeading()
        {
            StartSky();
            InputSimulator.SetCompassHeading(90f);
            Run(1);
            var arrow = GameObject.Find("Interface/SpotterButton/arrow").transform;
            Assert.Equal(90f, arrow.localRotation.eulerAngles.z, 3);

            InputSimulator.SetCompassHeading(200f);
            Run(1);
            // eulerAngles reports z in 0 to 360, so a heading of 200 reads back as 200 and not as
            // -160.
            Assert.Equal(200f, arrow.localRotation.eulerAngles.z, 3);
        }

        // The reality plane shows the back camera's picture over the whole screen; the field of
        // view comes from the camera plugin, with a default when it does not know it.
        [Fact]
        public void RealityPlaneShowsTheBackCamera()
        {
            // Two devices are listed and only Back is not marked front, so the plane must pick
            // Back.
            EngineSettings.Set("webCamDevices", "front:Front, Back");
            StartSky();
            var plane = Object.FindObjectOfType<RealityPlane>();
            bool? shown = null;
            plane.realityChanged = on => shown = on;
            Assert.Equal(55.8f, plane.FieldOfView);

            plane.Opened = true;
            Run(1);
            var texture = (WebCamTexture)plane.GetComponent<MeshRenderer>().material.mainTexture;
            Assert.Equal(new object[] { true, true, "Back" }, new object[] { shown, texture.isPlaying, texture.deviceName });
            // 1280x720 over 1080x1920: the long sides meet, the short side overflows.
            Assert.Equal(new Vector3(960, 540, 0), plane.GetComponent<MeshFilter>().sharedMesh.vertices[3]);

            plane.Opened = false;
            // Closing the plane both stops the texture and reports false through realityChanged.
            Assert.Equal(new object[] { false, false }, new object[] { shown, texture.isPlaying });
        }

        [Fact]
        public void RealityPlaneWithoutABackCameraAlerts()
        {
            EngineSettings.Set("webCamDevices", "front:Front");
            // The field of view given here replaces the 55.8 default seen in the test above.
            EngineSettings.Set("cameraFieldOfView", "62");
            StartSky();
            var plane = Object.FindObjectOfType<RealityPlane>();

            // One alert shows at a time: one that the start left open is answered first.
            if (SkyCore.interfaceScript.AlertManager.IsAlertOpened)
                SkyCore.interfaceScript.GetComponentsInChildren<Alert>().First(a => a.IsOpened || a.IsOpening).OnAlert("ButtonCancel");
            plane.Opened = true;
            // The alert text must appear within the 300 passed to RunUntil, and the plane then
            // closes itself.
            Assert.True(Player.Program.RunUntil(() => SkyCore.interfaceScript.GetComponentsInChildren<SpriteText>().Any(t => t.Text == "The camera is not available."), 300));
            Assert.False(plane.Opened);
            Assert.Equal(62f, plane.FieldOfView);
        }
    }
}
