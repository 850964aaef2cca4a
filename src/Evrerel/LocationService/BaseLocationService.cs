/*
 * Shared base for the location providers. It holds the current location and a stored flag
 * recording whether permission was requested, and turns changes in them into events. Init enables
 * the compass and reloads that flag from PlayerPrefsEx, and the PermissionWasRequested setter
 * writes it back only when it changes. Setting CurrentLocation to a different value raises
 * OnLocationUpdated, or OnError with Input.location.status when the new value is null. Start and
 * Stop only raise OnStarted and OnStopped, so subclasses call them after their own work.
 */
using System;
using UnityEngine;

namespace Evrerel.LocationService

{
    public abstract class BaseLocationService : ILocationService
    {
        protected bool permissionWasRequested = false;

        private Location currentLocation;

        public static readonly float TimeOut = 60.0f;

        public abstract bool IsLocationServiceAllowed { get; }

        public abstract bool IsLocationServiceEnabledByUser { get; }

        public abstract bool Update();

        public abstract bool RequestLocation(bool userRequest);

        public virtual void Init()
        {
            Input.compass.enabled = true;
            permissionWasRequested = PlayerPrefsEx.GetBool("LocationPermissionWasRequested");
        }

        public virtual bool PermissionWasRequested
        {
            get { return permissionWasRequested; }
            protected set
            {
                // Skips the preferences write when the value is unchanged.
                if (value != permissionWasRequested)
                {
                    permissionWasRequested = value;
                    PlayerPrefsEx.SetBool("LocationPermissionWasRequested", permissionWasRequested);
                }
            }
        }

        public virtual Location CurrentLocation
        {
            get { return currentLocation; }
            protected set
            {
                // Uses Location's != comparison, so assigning an equal value raises no event.
                // Setting null over null is also silent.
                if (currentLocation != value)
                {
                    currentLocation = value;
                    if (CurrentLocation != null)
                    {
                        if (OnLocationUpdated != null)
                            OnLocationUpdated(CurrentLocation);
                    }
                    else
                    {
                        if (OnError != null)
                            OnError("Unable to detemine device location. Status " + Input.location.status);
                    }
                }
            }
        }

        public event Action OnStarted;

        public event Action OnStopped;

        public event Action<string> OnError;

        public event Action<Location> OnLocationUpdated;

        public virtual void RequestPermission()
        {
            PermissionWasRequested = true;
        }

        public virtual void Start()
        {
            if (OnStarted != null)
                OnStarted();
        }

        public virtual void Stop()
        {
            if (OnStopped != null)
                OnStopped();
        }

        protected virtual void Error(string message)
        {
            if (OnError != null)
                OnError(message);
        }
    }
}
