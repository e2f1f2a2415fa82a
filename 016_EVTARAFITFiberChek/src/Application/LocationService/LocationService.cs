using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Zalronex;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
    /// <summary>
    /// Wraps the platform location service and turns positions into addresses through
    /// AddressInfoAPI.
    /// </summary>
    public class LocationService : ILocationService
    {
        private static ILogger Logger = LoggingService.GetLogger("LocationService");
        private IPlatformLocationService _platformService;
        public LocationService(IPlatformLocationService platformService) 
        {
            _platformService = platformService;
        }

        #region ILocationService Members
        public bool IsPaused { get; private set; }

        public EVTARA.FIT.Zalronex.GeolocationInfo LastKnownLocation
        {
            get { return _platformService.LastKnownLocation; }
        }

        public EVTARA.FIT.Zalronex.GeolocationInfo CurrentLocation
        {
            get { return _platformService.CurrentLocation; }
        }

        public IPlatformLocationService PlatformService
        {
            get { return _platformService; }
        }

        /// <summary>
        /// Get the address for the given location
        /// </summary>
		public string GetAddress(GeolocationInfo location, int timeoutMS)
		{
			// A lookup near China can make two requests, so the total wait can reach twice
			// timeoutMS.
			string address = GetAddress(location, false, timeoutMS);//Pass false to request the address from the default maps server
			
			if (address == null && IsInChina(location))//If no address was found, check whether the location is in China
				address = GetAddress(location, true, timeoutMS); // Pass 'true' to request the address from the China maps server

			return address;
		}

		/// <summary>
		/// call to stop the location service.
		/// </summary>
		public void Pause()
		{
			// Pause and Resume are idempotent; repeated calls do not stop or start the platform
			// service again.
			if (!IsPaused)
			{
				_platformService.Stop();
				IsPaused = true;
			}
		}

		/// <summary>
		/// Call to restart the location service.
		/// </summary>
		public void Resume()
		{
			if (IsPaused)
			{
				_platformService.Start();
				IsPaused = false;
			}
		}
        #endregion ILocationService Members

        #region Private

		/// <summary>
		/// Returns null for a non-200 status, a non-"OK" API status, or any exception. A null
		/// location also ends up here as a caught exception.
		/// </summary>
		private static string GetAddress(GeolocationInfo loc, bool useChinaServer, int timeout)
		{
			string address = null;
			try
			{
				// The invariant culture keeps the decimal point. For example, 35.5 and 105.25
				// become "35.5,105.25", not "35,5,105,25".
				var response = AddressInfoAPI.GetAddress(string.Format(CultureInfo.InvariantCulture, "{0},{1}",
					loc.Latitude, loc.Longitude), useChinaServer, timeout);

				if (response.StatusCode != HttpStatusCode.OK || !response.ApiResponse.Status.EqualsIgnoreCase("OK"))
				{
					LogFailedResponse(response, useChinaServer);
					return null;
				}

				// Only the first result is used. With no results SingleResult is null, and the
				// resulting exception is caught below.
				address = response.SingleResult.Address;
			}
			catch (Exception ex)
			{
				address = null;
				Logger.Warn("Failed to get address", ex);
			}

			return address;
		}

		private static void LogFailedResponse(MapRestResponse response, bool useChinaServer)
		{
			// When the body did not parse as JSON, nothing is logged or tracked here.
			if (response.ApiResponse != null)
			{
				string status = response.ApiResponse.Status;
				string msg = response.ApiResponse.ErrorMessage;

				Logger.Warn("Maps api call failed. Status: {0}, Error: {1}, ChinaServer: {2}", status, msg, useChinaServer);
				var sampleInfo = new Dictionary<string, string>();
				sampleInfo.Add("status", status);
				sampleInfo.Add("error", msg);
				sampleInfo.Add("chinaServer", useChinaServer.ToInvariantString());
				ActivityMonitor.Instance.TrackEvent("Error", "Get Address", sampleInfo, false);
			}
		}

		private static bool IsInChina(GeolocationInfo loc)
		{
			if (loc != null)
			{
				double chinaPosLat = 35;
				double chinaPosLon = 105;
				// The threshold is about 34.4 squared, giving a circle of roughly 34.4 degrees
				// around (35, 105). For example, (40, 116) gives 25 + 121 = 146, which is within
				// 1186.
				double diffInDegreesThresholdSquared = 1186;   //this is a good rough estimate to say if the device is in China or not.

				// Pythagorean distance between two points squared (sqrt omitted for performance):
				if (Math.Pow(chinaPosLat - loc.Latitude, 2) +
					Math.Pow(chinaPosLon - loc.Longitude, 2) <= diffInDegreesThresholdSquared)
				{
					return true;
				}
			}
			return false;
		}

        #endregion Private
	}
}
