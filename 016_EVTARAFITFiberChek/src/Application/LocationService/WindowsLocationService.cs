/*
 * Wraps a GeoCoordinateWatcher and reports known positions as GeolocationInfo. Position events set
 * LastKnownLocation and raise LocationChanged, while CurrentLocation just returns the stored
 * value. Start begins watching once and also tries an early read in the background. Stop ends
 * watching and allows Start to run again.
 */
using System;
using System.Device.Location;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Zalronex;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	public class WindowsLocationService : IPlatformLocationService
	{
		private static ILogger Logger = LoggingService.GetLogger("LocationService");

		private GeoCoordinateWatcher _watcher;
		private bool _started;

		#region Construction

		public WindowsLocationService()
		{
			_watcher = new GeoCoordinateWatcher();
			_watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
		}

		#endregion


		#region Event Handling

		private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
		{
			GeoCoordinate coord = e.Position.Location;
			// Unknown coordinates are ignored, so the last known value is kept.
			if (!coord.IsUnknown)
			{
				LastKnownLocation = new GeolocationInfo(
					coord.Latitude, coord.Longitude, coord.Altitude, coord.HorizontalAccuracy, e.Position.Timestamp.DateTime);
				if (LocationChanged != null)
				{
					LocationChanged(this, LastKnownLocation);
				}
			}
		}

		#endregion


		#region IPlatformLocationService Implementation

		public bool IsPlatformServiceEnabled
		{
			get { return _watcher.Status != GeoPositionStatus.Disabled; }
		}

		#region Location

		public GeolocationInfo LastKnownLocation
		{
			get;
			private set;
		}

		public GeolocationInfo CurrentLocation
		{
			get
			{
				// We don't have to actively poll to get a value
				return LastKnownLocation;
			}
		}

		public event EventHandler45<GeolocationInfo> LocationChanged;

		public void Start()
		{
			try
			{
				if (!_started)
				{
					// Passing true starts the watcher without showing a permission prompt.
					_watcher.Start(true);
					_started = true;

					// Sometimes the location is unknown for the first attempt to get from the Position,
					// so we'll try in a background thread to check while waiting for events.

					ThreadPoolHelper.Enqueue(() =>
					{
						// Fills LastKnownLocation only if no event has set it yet, and does not
						// raise LocationChanged.
						if (LastKnownLocation == null)
						{
							GeoCoordinate coord = _watcher.Position.Location;
							if (!coord.IsUnknown)
							{
								LastKnownLocation = new GeolocationInfo(
									coord.Latitude, coord.Longitude, coord.Altitude, coord.HorizontalAccuracy, _watcher.Position.Timestamp.DateTime);
							}
						}
					});
				}
			}
			catch (Exception ex)
			{
				// If Start throws before _started is set, a later call tries again.
				Logger.Warn("Exception starting GeoCoordinateWatcher", ex);
			}
		}

		public void Stop()
		{
			if (_started)
			{
				_watcher.Stop();
				_started = false;
			}
		}
		#endregion

		#endregion
	}
}
