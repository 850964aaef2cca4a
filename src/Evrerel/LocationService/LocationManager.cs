/*
 * Keeps one location manager as a singleton over an Android location service, relaying the
 * service's start, stop, error and update events through its own events. RequestLocation asks the
 * service for a location directly. If that fails while the user asked or access is allowed, it
 * either reports that location is disabled by the user or flags a start. Update then starts the
 * service on the next frame and counts down a timeout, restarting the service with an error when
 * it runs out. The event handlers keep IsUpdating in step and reload the timer.
 */
using System;
using Evrerel.LocationService;

namespace Evrerel.LocationService
{
	public sealed class LocationManager : Singleton<LocationManager>
	{
		private ILocationService service;

		public event Action OnStarted;
		public event Action OnStopped;
		public event Action<string> OnError;
		public event Action<Location> OnLocationUpdated;

		bool needUpdate;
		float updateTimer;

		/// <summary>
		/// Subscribes four handlers to the service here; OnDestroy removes the same four before the
		/// base teardown.
		/// </summary>
		private LocationManager()
		{
			IsUpdating = false;

			service = new AndroidLocationService ();
			service.OnStarted	+= LocationServiceStarted;
			service.OnStopped	+= LocationServiceStopped;
			service.OnError		+= LocationServiceError;
			service.OnLocationUpdated += LocationUpdated;
		}

		public override void OnDestroy ()
		{
			service.OnStarted	-= LocationServiceStarted;
			service.OnStopped	-= LocationServiceStopped;
			service.OnError		-= LocationServiceError;
			service.OnLocationUpdated -= LocationUpdated;

			base.OnDestroy ();
		}

		public bool PermissionWasRequested {
			get { return service.PermissionWasRequested; }
		}

		public bool IsLocationServiceAllowed {
			get { return service.IsLocationServiceAllowed; }
		}

		public bool IsUpdating { get; private set; }

		/// <summary>
		/// A true result from the service ends the request. needUpdate is only set while not
		/// already updating, so repeated requests don't restart a running service.
		/// </summary>
		public void RequestLocation(bool userRequest = false) {
			if (service.RequestLocation(userRequest)) {
			}
			else if (userRequest == true || service.IsLocationServiceAllowed == true) {
				if (service.IsLocationServiceEnabledByUser == false) {
					OnError.Raise("User not allowed location service");
				}
				else if (IsUpdating == false) {
					needUpdate = true;
				}
			}
		}

		public Location CurrentLocation {
			get { return service.CurrentLocation; }
		}

		void Awake () {
			service.Init ();
		}

		void Update () {
			if (needUpdate) {
				needUpdate = false;

				IsUpdating = true;
				service.Start ();
			}

			if (IsUpdating == false) return;

			// A false result means no location yet this frame. The timer drops by deltaTime until
			// it reaches zero, then the service is stopped, an error raised and the service
			// started again.
			if (service.Update() == false) {
				if (updateTimer <= 0.0F) {
					service.Stop ();
					OnError.Raise("Can't initialize location: time out");
					service.Start ();
				}
				else {
					updateTimer -= UnityEngine.Time.deltaTime;
				}
			}
		}

		void LocationServiceStarted() {
			IsUpdating = true;

			// The timeout is reloaded from BaseLocationService.TimeOut each time the service
			// reports it has started, including after a timeout restart.
			updateTimer = BaseLocationService.TimeOut;

			OnStarted.Raise();
		}

		void LocationServiceStopped() {
			IsUpdating = false;

			OnStopped.Raise();
		}

		void LocationUpdated(Location obj) {
			OnLocationUpdated.Raise((Location)obj);

		}

		void LocationServiceError(string obj) {
			OnError.Raise((string)obj);
		}
	}
}
