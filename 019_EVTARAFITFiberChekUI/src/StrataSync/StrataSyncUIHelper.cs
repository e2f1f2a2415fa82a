/*
 * Drives sync runs from the UI and records usage statistics for them. Both sync entry points
 * follow the same path: post a busy notice, check server reachability and whether sign-in is
 * needed inside PseudoWaitHandle.RunAndWait, warn if the server is unreachable, sign in if
 * required, then show a progress dialog and run the manager's sync with its callback. The
 * statistics dictionary is handed to the manager during the sync, then completed with result and
 * view entries and sent as a tracking event. A separate check shows only the unreachable warning
 * and reports reachability as a boolean.
 */
using System.Windows;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.UI.Setup;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.UI.StrataSync
{
	public static class StrataSyncUIHelper
	{
		public static SyncResult2 SyncAll(IUnityContainer container, Window window, FrameworkElement callingView)
		{
			SyncResult2 result = SyncResult2.Success;
			Dictionary<string, string> ustats = new Dictionary<string, string>();

			IStrataSyncManager2 strataSyncMgr = container.Resolve<IStrataSyncManager2>();
			INotificationService notificationService = container.Resolve<INotificationService>();
			IMessageBoxService messageBox = container.Resolve<IMessageBoxService>();
			string message = null;

			// Set inside the delegate; message stays null unless the server is unreachable, and
			// only in that case is doLogin left unread.
			bool doLogin = false;
			var busyItem = notificationService.PostBusyItem("ShellWindow.InitializingStrataSync");
			PseudoWaitHandle.RunAndWait(() =>
			{
				if (!strataSyncMgr.CanReachServer())
				{
					message = "NoInternetConnectionError2".Localize();
					return;
				}
				doLogin = strataSyncMgr.GetNeedsLogin();
			});
			busyItem.Dismiss();

			if (message != null)
			{
				messageBox.Show(message, "", MessageBoxResponse.Ok, MessageBoxType.Warning);
				result = SyncResult2.CanNotReachStrataSyncServer;
			}
			else
			{
				bool loginFailed = false;
				if (doLogin)
				{
					LoginResult loginResult = strataSyncMgr.PerformLogin();
					// A network error and an empty token each store their own result entry here,
					// so the later fallback using result.ToString() is skipped for them.
					if (loginResult.NetworkError)
					{
						message = "LoginFailedNetworkError".Localize();
						messageBox.Show(message, "", MessageBoxResponse.Ok, MessageBoxType.Warning);
						result = SyncResult2.CanNotReachStrataSyncServer;
						ustats.Add("result", "Error_LoginError");
						loginFailed = true;
					}
					else if (loginResult.AccessToken.IsNullOrEmpty())
					{
						result = SyncResult2.NotLoggedIn;
						ustats.Add("result", "LoginFailed");
						loginFailed = true;
					}
				}
				// The status dialog is shown without blocking so the callback from its helper can
				// report progress while the sync runs.
				if (!loginFailed)
				{
					SyncStatusDialog2.CallbackHelper ssSyncCallbacks = new SyncStatusDialog2.CallbackHelper();
					SyncStatusDialog2 ssDlg = new SyncStatusDialog2(ssSyncCallbacks);
					ssDlg.Owner = window;
					ssDlg.Show();
					PseudoWaitHandle.RunAndWait(() =>
					{
						// ustats is passed in so the manager can add entries; any "result" it adds
						// takes precedence over the fallback below.
						result = strataSyncMgr.SyncAll(ssSyncCallbacks.GetCallback(), ustats);
					});
				}
			}

			if (!ustats.ContainsKey("result"))
				ustats.Add("result", result.ToString());
			var viewSource = "unknown";
			// A ShellWindow caller is recorded as "main" and a setup view as "setup"; any other
			// caller, or null, stays "unknown".
			if (callingView is ShellWindow)
				viewSource = "main";
			if (callingView is StrataSyncSetupView2)
				viewSource = "setup";
			ustats.Add("view", viewSource);

			var ustats2 = new Dictionary<string, string>();
			string devDataStr = null;
			// Copies every other entry in enumeration order and holds back "devData", so keys
			// result, devData, view come out as result, view, devData.
			foreach (var item in ustats)
			{ // to ensure that "devData" is last
				if (item.Key == "devData")
					devDataStr = item.Value;
				else
					ustats2.Add(item.Key, item.Value);
			}
			if (devDataStr != null)
				ustats2.Add("devData", devDataStr);

			ActivityMonitor.Instance.TrackEvent("StrataSync", "Sync All", ustats2);

			return result;
		}
		
		/// <summary>
		/// Same flow as SyncAll, but syncs one device through the manager and tracks a "Sync
		/// Device" event.
		/// </summary>
		public static SyncResult2 SyncDevice(IUnityContainer container, Window window, 
												FrameworkElement callingView, IStrataSyncDevice device)
		{
			SyncResult2 result = SyncResult2.Success;
			Dictionary<string, string> ustats = new Dictionary<string, string>();

			IStrataSyncManager2 strataSyncMgr = container.Resolve<IStrataSyncManager2>();
			INotificationService notificationService = container.Resolve<INotificationService>();
			IMessageBoxService messageBox = container.Resolve<IMessageBoxService>();
			string message = null;

			bool doLogin = false;
			var busyItem = notificationService.PostBusyItem("ShellWindow.InitializingStrataSync");
			PseudoWaitHandle.RunAndWait(() =>
			{
				if (!strataSyncMgr.CanReachServer())
				{
					message = "NoInternetConnectionError2".Localize();
					return;
				}
				doLogin = strataSyncMgr.GetNeedsLogin();
			});
			busyItem.Dismiss();

			if (message != null)
			{
				messageBox.Show(message, "", MessageBoxResponse.Ok, MessageBoxType.Warning);
				result = SyncResult2.CanNotReachStrataSyncServer;
			}
			else
			{
				bool loginFailed = false;
				if (doLogin)
				{
					LoginResult sslr = strataSyncMgr.PerformLogin();
					if (sslr.NetworkError)
					{
						message = "LoginFailedNetworkError".Localize();
						messageBox.Show(message, "", MessageBoxResponse.Ok, MessageBoxType.Warning);
						result = SyncResult2.CanNotReachStrataSyncServer;
						ustats.Add("result", "Error_LoginError");
						loginFailed = true;
					}
					else if (sslr.AccessToken.IsNullOrEmpty())
					{
						result = SyncResult2.NotLoggedIn;
						ustats.Add("result", "LoginFailed");
						loginFailed = true;
					}
				}
				if (!loginFailed)
				{
					SyncStatusDialog2.CallbackHelper ssSyncCallbacks = new SyncStatusDialog2.CallbackHelper();
					SyncStatusDialog2 ssDlg = new SyncStatusDialog2(ssSyncCallbacks);
					ssDlg.Owner = window;
					ssDlg.Show();
					PseudoWaitHandle.RunAndWait(() =>
					{
						result = strataSyncMgr.SyncDevice(device, ssSyncCallbacks.GetCallback(), ustats);
					});
				}
			}

			if (!ustats.ContainsKey("result"))
				ustats.Add("result", result.ToString());
			var viewSource = "unknown";
			bool? syncAfterImport = null;
			if (callingView is StrataSyncSetupView2)
				viewSource = "setup";
			// Checked after the setup test, so a caller whose type name contains "Import" is
			// recorded as "import" even if it is also a setup view; a null caller stays "unknown".
			if (callingView != null && callingView.GetType().Name.Contains("Import"))
				viewSource = "import";
			ustats.Add("view", viewSource);
			if (syncAfterImport.HasValue)
				ustats.Add("syncAfterImport", (syncAfterImport.Value) ? "true" : "false");

			var ustats2 = new Dictionary<string, string>();
			string devDataStr = null;
			foreach (var item in ustats)
			{ // to ensure that "devData" is last
				if (item.Key == "devData")
					devDataStr = item.Value;
				else
					ustats2.Add(item.Key, item.Value);
			}
			if (devDataStr != null)
				ustats2.Add("devData", devDataStr);

			ActivityMonitor.Instance.TrackEvent("StrataSync", "Sync Device", ustats2);
			
			return result;
		}
		
		// return true if can reach server, otherwise show error and return false.
		public static Boolean CheckCanReachServer(IUnityContainer container)
		{
			IStrataSyncManager2 strataSyncMgr = container.Resolve<IStrataSyncManager2>();
			INotificationService notificationService = container.Resolve<INotificationService>();
			IMessageBoxService messageBox = container.Resolve<IMessageBoxService>();
			string message = null;

			var busyItem = notificationService.PostBusyItem("ShellWindow.InitializingStrataSync");
			// Runs only the reachability check; no login state is read here.
			PseudoWaitHandle.RunAndWait(() =>
			{
				if (!strataSyncMgr.CanReachServer())
				{
					message = "NoInternetConnectionError2".Localize();
					return;
				}
			});
			busyItem.Dismiss();

			if (message != null)
			{
				messageBox.Show(message, "", MessageBoxResponse.Ok, MessageBoxType.Warning);
				return false;
			}
			return true;
		}
	}
}
