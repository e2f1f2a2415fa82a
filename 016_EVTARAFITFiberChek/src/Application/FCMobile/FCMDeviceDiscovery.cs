/*
 * Finds portable devices that have an EVTARA\FiberChekMobile folder under a "Download" folder and
 * keeps them as IFCMDevice items keyed by device ID. At construction and whenever the WPD
 * discovery reports a new device, a thread-pool task searches that device's folder tree level by
 * level, and one search runs at a time. A match is passed back through the thread marshaller to
 * OnDeviceDiscovered, which adds an FCMDevice. When a device is removed, its item is dropped.
 * After every add or remove, all display names are rebuilt. The class also supplies one setup
 * command per device, which resolves an FCMDeviceSetup and raises the DeviceSetupOpened event with
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Text.RegularExpressions;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices.WPD;
using EVTARA.FIT.FiberChek.Application.Devices;
using Microsoft.Practices.Unity;
using EvtaraIct = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;
using EvtaraLogging = EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.FCMobile
{
	public class FCMDeviceDiscovery : DiscoveryBase<IFCMDevice, String>, IFCMDeviceDiscovery, IDeviceSetupCommandProvider
	{
		private WpdDeviceDiscovery _deviceDisco;
		/// <summary>
		/// Guard that stops Reenumerate from starting again while it is already running.
		/// </summary>
		private bool _reenumerating;
		private bool _needsInitialEnumeration = true;
		private CATActionCommand<IFCMDevice> _setupDeviceCmd;
		private IUnityContainer _container;
		private IRaisableEvent<FCMDeviceSetup> _deviceSetupEvent;
		private IThreadMarshaller _threadMarshaller;
        /// <summary>
        /// Held for the whole of each folder search, so searches on thread-pool threads run one
        /// after another.
        /// </summary>
        private Object _lock = new Object();
		private static ILogger Logger;

		public FCMDeviceDiscovery(IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
			: base(d => d.DeviceID)
		{
			if (Logger == null)
			{
				Logger = loggerFactory.CreateLogger(typeof(FCMDeviceDiscovery).Name);
			}

			_container = container;
			_deviceDisco = new WpdDeviceDiscovery();
			_deviceDisco.ItemArrived += deviceDisco_ItemArrived;
			_deviceDisco.ItemRemoved += deviceDisco_ItemRemoved;
			_setupDeviceCmd = new CATActionCommand<IFCMDevice>(this, "SetupDevice", SetupDeviceImpl);
			_deviceSetupEvent = eventScope.Register<FCMDeviceSetup>(this.GetType(), EventIDs.Window.DeviceSetupOpened);
			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
			// The initial listing goes through the marshaller, and each device then gets its own
			// thread-pool search.
			_threadMarshaller.InvokeAsync(new Action(delegate()
			{
				foreach (WpdDevice device in _deviceDisco.GetAvailableItems())
				{
					ThreadPool.QueueUserWorkItem(new WaitCallback(FindFCMFolderThread), device.DeviceId);
				}
			}
			));
		}

		private void deviceDisco_ItemArrived(object sender, WpdDevice item)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(FindFCMFolderThread), item.DeviceId);
		}

		private void deviceDisco_ItemRemoved(object sender, WpdDevice item)
		{
			// Only devices where the folder was found are in Items, so removal of any other device
			// is ignored.
			if (Items.ContainsKey(item.DeviceId))
			{
				IFCMDevice removed = Items[item.DeviceId];
				RemoveItem(removed);
				FixDuplicateNames();
				Logger.Debug("FCMobile device removed: \"{0}\"", removed.DeviceName);
			}
		}

		private void FindFCMFolderThread(object obj)
		{
            lock (_lock)
            {
              try
              {
			    String deviceId = (String)obj;
			    WpdDevice device = new WpdDevice(deviceId);
			    Queue<WpdFolderInfo> searchQueue = new Queue<WpdFolderInfo>();
			    WpdFolderInfo devRoot = device.GetFileSystemRoot();
			    searchQueue.Enqueue(devRoot);
			    // Each pass moves the whole queue into cq, so one pass handles one level. Because
			    // itDepth starts at -1 and must stay below 4, at most five passes run, covering
			    // the root and four levels below it, and "Download" can be found at most five
			    // levels deep.
			    int itDepth = -1;
			    while ((searchQueue.Count > 0) && (itDepth < 4))
			    {
				    itDepth++;
				    List<WpdFolderInfo> cq = new List<WpdFolderInfo>();
				    while (searchQueue.Count > 0)
				    {
					    cq.Add(searchQueue.Dequeue());
				    }
				    foreach (WpdFolderInfo wf in cq)
				    {
					    foreach (WpdFolderInfo child in wf.GetChildren().OfType<WpdFolderInfo>())
					    {
						    // "Download" must match exactly, while both spellings of
						    // "FiberChekMobile" are tried.
						    if (child.Name == "Download")
						    {
							    WpdFolderInfo evtaraFolder = child.TryGetFolder("EVTARA");
							    if (evtaraFolder != null)
							    {
								    WpdFolderInfo fcmFolder = evtaraFolder.TryGetFolder("FiberChekMobile");
								    if (fcmFolder == null)
								    {
									    fcmFolder = evtaraFolder.TryGetFolder("FiberChekMOBILE");
								    }
								    if (fcmFolder != null)
								    {
									    // Builds the path from the found folder upward, stopping
									    // below the root, e.g.
									    // "DEVICE\Internal\Download\EVTARA\FiberChekMobile".
									    string fcmPath = fcmFolder.Name;
									    WpdFolderInfo folder = fcmFolder.Parent;
									    while (folder != null && folder.Parent != null)
									    {
										    fcmPath = folder.Name + "\\" + fcmPath;
										    folder = folder.Parent;
									    }
									    // The result is handed to the marshaller's thread.
									    // Returning ends the search at the first match and
									    // releases the lock.
									    _threadMarshaller.InvokeAsync(new Action<string, string>(OnDeviceDiscovered), deviceId, fcmPath);
									    return;
								    }
							    }
						    }
						    // Every child folder is queued for the next level, including a
						    // "Download" folder that had no match.
						    searchQueue.Enqueue(child);
					    }
				    }
			    }
              }
              catch (Exception ex)
              {
                  // The device may be disconnected while its folders are being read.
                  Logger.Debug("FCMobile device search stopped: \"{0}\"", ex.Message);
              }
            }
		}

		private void OnDeviceDiscovered(string deviceId, string fcmFolderPath)
		{
            //First, verify that the device still exists
            WpdDevice device = _deviceDisco.GetAvailableItems().FirstOrDefault(d => d.DeviceId == deviceId);
            // The device may have left, or already been added by an earlier search, while the
            // search was queued.
            if (device != null && !Items.ContainsKey(deviceId))
            {
                // A leading "DEVICE\" component is removed, for example
                // "DEVICE\Internal\Download\EVTARA\FiberChekMobile" becomes
                // "Internal\Download\EVTARA\FiberChekMobile", which FCMDevice then resolves from
                // the device root.
                fcmFolderPath = Regex.Replace(fcmFolderPath, @"^DEVICE\\", "");
                FCMDevice fcMobile = new FCMDevice(device, fcmFolderPath, _container.Resolve<ILoggerFactory>());
                AddItem(fcMobile);
                FixDuplicateNames();
                Logger.Debug("FCMobile device arrived: \"{0}\"", fcMobile.DeviceName);
            }
		}

		private void Reenumerate()
		{
			if (_reenumerating)
			{
				return;
			}
			_reenumerating = true;
			
			IDictionary<string, Pair<WpdDevice, WpdFolderInfo>> devicesFound = GetConnectedDevices();
			List<string> removedDevices = Items.Keys.Except(devicesFound.Keys).ToList();
			List<string> newDevices = devicesFound.Keys.Except(Items.Keys).ToList();
			foreach (var removedId in removedDevices)
			{
				RemoveItem(Items[removedId]);
			}
			foreach (var newId in newDevices)
			{
				AddItem(new FCMDevice(devicesFound[newId].Item1, devicesFound[newId].Item2, _container.Resolve<ILoggerFactory>()));
			}
			FixDuplicateNames();
			_reenumerating = false;
		}

		private void FixDuplicateNames()
		{
			// Every label is rebuilt from DeviceName on each call, so names reflect only the
			// devices present now.
			var dupeNameFixer = new DuplicateNameFixer(2);
			// The cast holds because this class adds only FCMDevice instances.
			foreach (FCMDevice d in Items.Values.Cast<FCMDevice>())
			{
				d.DisplayName = dupeNameFixer.Fix(string.Format("FiberChekMOBILE ({0})", d.DeviceName));
			}
		}

		private static string[] _StorageFolders = new string[] 
		{
			"ALARMS",
			"DCIM",
			"DOWNLOAD",
			"MOVIES",
			"MUSIC",
			"NOTIFICATIONS",
			"PICTURES",
			"PODCASTS",
			"RINGTONES",
		};
		
		private IDictionary<string, Pair<WpdDevice, WpdFolderInfo>> GetConnectedDevices()
		{
			Dictionary<string, Pair<WpdDevice, WpdFolderInfo>> devices = new Dictionary<string, Pair<WpdDevice, WpdFolderInfo>>();

			foreach (WpdDevice apd in _deviceDisco.GetAvailableItems())
			{
				WpdFolderInfo storageRoot = FindStorageRoot(apd);
				if (storageRoot == null)
				{
					continue;
				}

				// The folder is looked up from the storage root found by its well-known children,
				// trying both spellings.
				WpdFolderInfo fcMobileFolder = storageRoot.TryGetFolder(@"Download\EVTARA\FiberChekMobile");
				if (fcMobileFolder == null)
				{
					fcMobileFolder = storageRoot.TryGetFolder(@"Download\EVTARA\FiberChekMOBILE");
				}
				if (fcMobileFolder != null)
				{
					devices.Add(apd.DeviceId, new Pair<WpdDevice, WpdFolderInfo>(apd, fcMobileFolder));
				}
			}

			return devices;
		}

		private WpdFolderInfo FindStorageRoot(WpdDevice device)
		{
			Queue<WpdFolderInfo> searchQueue = new Queue<WpdFolderInfo>();
			searchQueue.Enqueue(device.GetFileSystemRoot());
			while (searchQueue.Count > 0)
			{
				WpdFolderInfo current = searchQueue.Dequeue();
				var childTable = new Dictionary<string, WpdFolderInfo>();
				foreach (WpdFolderInfo child in current.GetChildren().OfType<WpdFolderInfo>())
				{
					// Keys are upper-cased, so matching ignores case. Folders whose names differ
					// only in case collapse into one entry, and the last one wins.
					childTable[child.Name.ToUpper()] = child;
				}
				if (childTable.ContainsKey("DOWNLOAD"))
				{
					int count = 0;
					for (int i = 0; i < _StorageFolders.Length; i++)
					{
						if (childTable.ContainsKey(_StorageFolders[i]))
						{
							count++;
						}
						// The check runs after each name, so the folder is returned at the third
						// match. For children DOWNLOAD, DCIM and MUSIC the count reaches 3 at
						// MUSIC, and with only DOWNLOAD and DCIM the search goes deeper.
						if (count > 2)
						{
							return current;
						}
					}
				}
				foreach (WpdFolderInfo child in childTable.Values)
				{
					searchQueue.Enqueue(child);
				}
			}
			return null;
		}

		public void Dispose()
		{
            _deviceDisco.Dispose();
		}

		private void SetupDeviceImpl(IFCMDevice device)
		{
			// The setup is built by the container, with this device supplied for its IFCMDevice
			// dependency.
			FCMDeviceSetup setup = _container.Resolve<FCMDeviceSetup>(new DependencyOverride<IFCMDevice>(device));
			var eventArgs = new CATEventArgs<FCMDeviceSetup>(this, setup);
			_deviceSetupEvent.RaiseEvent(eventArgs);
		}

		public IEnumerable<EvtaraIct.ICATCommand> GetSetupCommands()
		{
			List<EvtaraIct.ICATCommand> ret = new List<EvtaraIct.ICATCommand>();
			// There is one command per current device, labeled with its DisplayName, and all of
			// them share _setupDeviceCmd.
			foreach (IFCMDevice device in GetAvailableItems())
			{
				ret.Add(new DeviceSetupCommandWrapper<IFCMDevice>(_setupDeviceCmd, device, device.DisplayName));
			}
			return ret;
		}
	}
}
