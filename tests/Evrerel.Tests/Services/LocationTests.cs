using System.Collections.Generic;
using Evrerel.LocationService;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class LocationTests : ServicesFixture
    {
        [Fact]
        public void WithoutAFixTheRequestTimesOutWithAnErrorAndTriesAgain()
        {
            EngineSettings.Set("latitude", "none");
            var errors = new List<string>();
            LocationManager.Instance.OnError += errors.Add;
            LocationManager.Instance.RequestLocation(true);
            for (int i = 0; i < 60; i++)
                EngineLoop.Tick(1f);
            Assert.Empty(errors);
            for (int i = 0; i < 3; i++)
                EngineLoop.Tick(1f);

            Assert.Equal(new[] { "Can't initialize location: time out" }, errors);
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
            Assert.Equal((int)AndroidPermissions.RequestCode.LOCATION_FINE, Assert.Single(PermissionPluginStandIn.Requests).RequestCode);
            Assert.True(LocationManager.Instance.PermissionWasRequested);
            Assert.False(LocationManager.Instance.IsUpdating);
        }
    }
}
