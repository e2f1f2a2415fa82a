/*
 * Carries the settings ActivityMonitor reads at Startup and while building hits: destination,
 * identity, retry and queue limits, storage paths and an optional filter. The constructor fills
 * defaults from the current UI culture and the primary screen, and CopyFrom then overrides the
 * entries present in a property map. BackgroundConfigure may later replace Destination and Filter
 * on the same instance.
 */
using EVTARA.FIT.SST;
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EVTARA.FIT.Analytics
{
	public class AnalyticsConfig
	{
		public AnalyticsConfig()
		{
			UserLanguage = Thread.CurrentThread.CurrentUICulture.Name;
			Destination = new Uri("http://www.google-analytics.com/collect");
			FailedSendRetryMaxCount = 2;
			FailedSendRetryInterval = 5000; // 5 sec
			CheckInternetInterval = 300000; // 5 min
			// With int.MaxValue the backlog trim in GetBacklog has no practical effect.
			QueueLengthLimit = int.MaxValue;

			try
			{
				// Without a screen the sizes stay 0, and AddSharedParams then leaves out the sr
				// parameter.
				Rectangle bounds = Screen.PrimaryScreen.Bounds;

				ScreenWidth = bounds.Width;
				ScreenHeight = bounds.Height;
			}
			catch
			{
			}
		}

		public Uri Destination { get; set; }
		public Uri ConfigUrl { get; set; }
		public string TrackingID { get; set; }
		public Guid ClientID { get; set; }
		public string ApplicationName { get; set; }
		public string ApplicationVersion { get; set; }
		public string UserLanguage { get; set; }
		public int ScreenWidth { get; set; }
		public int ScreenHeight { get; set; }
		public int FailedSendRetryMaxCount { get; set; }
		public int FailedSendRetryInterval { get; set; }
		public int CheckInternetInterval { get; set; }
		public int QueueLengthLimit { get; set; }
		public string BacklogStorageFile { get; set; }
		public string StorageFolder { get; set; }
		public bool IsInternalMachine { get; set; }
		public string UserAgent { get; set; }

		public Uri FilterUrl { get; set; }

		public UstatsFilter Filter { get; set; }


		/// <summary>
		/// Only keys readable with the expected type are applied, and the rest keep their current
		/// values. A malformed Destination or ClientID string throws from the Uri constructor or
		/// Guid.Parse.
		/// </summary>
		public void CopyFrom(IPropertyMap map)
		{
			if (map.CanGetString("Destination"))
			{
				Destination = new Uri(map.GetString("Destination"));
			}
			if (map.CanGetInt("FailedSendRetryMaxCount"))
			{
				FailedSendRetryMaxCount = map.GetInt("FailedSendRetryMaxCount");
			}
			if (map.CanGetInt("FailedSendRetryInterval"))
			{
				FailedSendRetryInterval = map.GetInt("FailedSendRetryInterval");
			}
			if (map.CanGetInt("CheckInternetInterval"))
			{
				CheckInternetInterval = map.GetInt("CheckInternetInterval");
			}
			if (map.CanGetString("TrackingID"))
			{
				TrackingID = map.GetString("TrackingID");
			}
			if (map.CanGetString("ClientID"))
			{
				ClientID = Guid.Parse(map.GetString("ClientID"));
			}
			if (map.CanGetString("ApplicationName"))
			{
				ApplicationName = map.GetString("ApplicationName");
			}
			if (map.CanGetString("ApplicationVersion"))
			{
				ApplicationVersion = map.GetString("ApplicationVersion");
			}
			if (map.CanGetString("BacklogStorageFile"))
			{
				BacklogStorageFile = map.GetString("BacklogStorageFile");
			}
			if (map.CanGetBool("IsInternalMachine"))
			{
				IsInternalMachine = map.GetBool("IsInternalMachine");
			}
			if (map.CanGetInt("QueueLengthLimit"))
			{
				QueueLengthLimit = map.GetInt("QueueLengthLimit");
			}
		}
	}
}
