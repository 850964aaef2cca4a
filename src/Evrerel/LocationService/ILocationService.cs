/*
 * Declares a location service with start, stop, error and update events, flags for permission and
 * enablement, the current Location, and calls for setup, permission, start and stop, plus request
 * and update calls that return bool.
 */
using System;

namespace Evrerel.LocationService
{
  public interface ILocationService
  {
    event Action OnStarted;
    event Action OnStopped;
    event Action<string> OnError;
    event Action<Location> OnLocationUpdated;

    bool PermissionWasRequested { get; }
    bool IsLocationServiceAllowed { get; }
    bool IsLocationServiceEnabledByUser { get; }

    Location CurrentLocation { get; }

    void Init();

    void RequestPermission();
    void Start();
    void Stop();
    bool RequestLocation(bool userRequest);
    bool Update();
  }
}
