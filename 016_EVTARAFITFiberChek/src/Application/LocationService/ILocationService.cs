using EVTARA.FIT.Zalronex;
using System;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	/// <summary>
	/// Interface to a service that can be queried to obtain the tech's current location.
	/// </summary>
	public interface ILocationService
	{
		/// <summary>
		/// The last fix known, which may be stale.
		/// </summary>
		GeolocationInfo LastKnownLocation { get; }
		GeolocationInfo CurrentLocation { get; }
		/// <summary>
		/// While paused, locations are not updated.
		/// </summary>
		bool IsPaused { get; }

		void Pause();
		void Resume();
		/// <summary>
		/// Looks up a street address for a location, waiting at most timeoutMS milliseconds.
		/// </summary>
		string GetAddress(GeolocationInfo location, int timeoutMS);
		IPlatformLocationService PlatformService { get; }
	}

	/// <summary>
	/// A simple retrieval of the last known location.
	/// </summary>
	public interface IPlatformLocationService
	{
		bool IsPlatformServiceEnabled { get; }
		void Start();
		void Stop();
		GeolocationInfo LastKnownLocation { get; }
		GeolocationInfo CurrentLocation { get; }

		/// <summary>
		/// Raised with the new fix each time the platform reports a location change.
		/// </summary>
		event EventHandler45<GeolocationInfo> LocationChanged;
	}

}
