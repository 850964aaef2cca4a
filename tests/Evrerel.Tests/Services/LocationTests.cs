/*
 * Drives the location service through simulated device settings. EngineSettings decides how the
 * permission is answered and whether a fix exists. The tests follow LocationManager's errors,
 * retries and permission requests, and the observer's current place as the location list changes
 * it.
 */
using System.Collections.Generic;
using Evrerel.LocationService;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class LocationTests : ServicesFixture
    {
        [Fact]
        public void CurrentPlaceMovesTheObserverAndACityFoundByItsNameStartIsPicked()
        {
            EngineSettings.Set("promptPermissions", "ACCESS_FINE_LOCATION");
            var ui = StartSky();
            ui.PerformAction("OpenLocation", null);
            Run(15);
            var list = ui.GetComponentInChildren<LocationList>();
            var observer = SkyCore.navigator.GetObserver();

            // The device asks for the permission, then gives its fix (the player's settings).
            list.LocateClick();
            // A GPS-type place shows the observer's location came from the device's fix.
            Assert.True(Player.Program.RunUntil(() => observer.CurrentLocation.type == Location.Type.GPS, 30));
            Assert.Equal(51.4779, observer.CurrentLocation.Latitude, 4);
            Assert.Equal(-0.0015, observer.CurrentLocation.Longitude, 4);
            Assert.True(States.isHere);
            // The nearest city to the fix is looked up among the list's own cities.
            Assert.Equal("London", list.NearestCity(observer.CurrentLocation).Name);

            list.OnTextChanged(null, "new");
            Assert.Equal(3, list.ItemCount(0));
            // Typing "new" leaves three cities in the first section, and the third is picked.
            list.OnItemClick(0, 2);
            Run(2);
            Assert.Equal("New York", observer.CurrentLocation.Name);
            Assert.Equal(Location.Type.User, observer.CurrentLocation.type);
            // A picked city is a user place, which clears isHere.
            Assert.False(States.isHere);
        }

        [Fact]
        public void WithoutAFixTheRequestTimesOutWithAnErrorAndTriesAgain()
        {
            // No fix is given, so the request can only time out.
            EngineSettings.Set("latitude", "none");
            var errors = new List<string>();
            LocationManager.Instance.OnError += errors.Add;
            LocationManager.Instance.RequestLocation(true);
            for (int i = 0; i < 60; i++)
                EngineLoop.Tick(1f);
            Assert.Empty(errors);
            for (int i = 0; i < 3; i++)
                EngineLoop.Tick(1f);

            // Sixty one-second ticks raised no error and the timeout came within three more, so
            // the limit lies between 60 and 63 seconds.
            Assert.Equal(new[] { "Can't initialize location: time out" }, errors);
            // The manager keeps updating after the timeout, with still no place.
            Assert.True(LocationManager.Instance.IsUpdating);
            Assert.Null(LocationManager.Instance.CurrentLocation);
        }

        [Fact]
        public void DeniedPermissionRaisesAnErrorAndStartsNothing()
        {
            EngineSettings.Set("deniedPermissions", "ACCESS_FINE_LOCATION");
            // The start makes the dispatcher that brings the answer back to the main thread.
            Dispatcher.Instance.Ensure();
            var errors = new List<string>();
            LocationManager.Instance.OnError += errors.Add;
            LocationManager.Instance.RequestLocation(true);
            Player.Program.RunUntil(null, 3);

            Assert.Equal(new[] { "User not allowed location service" }, errors);
            // Exactly one permission request was made, with the fine-location code.
            Assert.Equal((int)AndroidPermissions.RequestCode.LOCATION_FINE, Assert.Single(PermissionPluginStandIn.Requests).RequestCode);
            Assert.True(LocationManager.Instance.PermissionWasRequested);
            // After the refusal nothing starts updating.
            Assert.False(LocationManager.Instance.IsUpdating);
        }
    }
}
