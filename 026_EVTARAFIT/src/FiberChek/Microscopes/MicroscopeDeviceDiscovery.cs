/*
 * Keeps a live set of IMicroscope objects that mirrors a lower-level discovery of microscope
 * device interfaces, keyed by ConnectionPathID. The constructor first builds microscopes for the
 * interfaces already available, then subscribes to arrival and removal events so later changes go
 * through the same add and remove paths. Each interface is turned into an SCFMicroscope whose
 * options depend on its concrete interface type and device family. On removal the microscope
 * leaves the set and is disposed.
 */
using System;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Microscopes
{
	public class MicroscopeDeviceDiscovery : DiscoveryBase<IMicroscope, object>, IMicroscopeDeviceDiscovery
	{
		private IDiscovery<IMicroscopeDevInterface> _devInterfaceDisco2;
		private IMicroscopeSettingsStore _micSettingsStore;
		private IProfileStoreMap _profileStoreMap;
		/// <summary>
		/// The key selector passed to the base makes ConnectionPathID the identity of an item.
		/// Adding and removing both match items on that key.
		/// </summary>
		public MicroscopeDeviceDiscovery(IDiscovery<IMicroscopeDevInterface> devInterfaceDisco2, IMicroscopeSettingsStore micSettingsStore, IProfileStoreMap profileStoreMap)
			: base(m => m.ConnectionPathID)
		{
			this._devInterfaceDisco2 = devInterfaceDisco2;
			this._micSettingsStore = micSettingsStore;
			this._profileStoreMap = profileStoreMap;

			// Existing interfaces are added before the event handlers are attached. Because
			// AddDeviceImpl skips keys already present, a device reported by both the enumeration
			// and an arrival event is added once.
			foreach (IMicroscopeDevInterface dev in this._devInterfaceDisco2.GetAvailableItems())
			{
				AddDeviceImpl(dev);
			}
			this._devInterfaceDisco2.ItemArrived += new EventHandler45<IMicroscopeDevInterface>(devInterfaceDisco2_ItemArrived);
			this._devInterfaceDisco2.ItemRemoved += new EventHandler45<IMicroscopeDevInterface>(devInterfaceDisco2_ItemRemoved);
		}

		private void devInterfaceDisco_ItemArrived(object sender, EVTARA.FIT.Devices.DiscoveryEventArgs<IMicroscopeDevInterface> e)
		{
			AddDeviceImpl(e.Item);
		}

		private void devInterfaceDisco_ItemRemoved(object sender, EVTARA.FIT.Devices.DiscoveryEventArgs<IMicroscopeDevInterface> e)
		{
			RemoveDeviceImpl(e.Item);
		}

		private void devInterfaceDisco2_ItemArrived(object sender, IMicroscopeDevInterface e)
		{
			AddDeviceImpl(e);
		}

		private void devInterfaceDisco2_ItemRemoved(object sender, IMicroscopeDevInterface e)
		{
			RemoveDeviceImpl(e);
		}

		/// <summary>
		/// Builds the microscope with baseline options (no auto-center, USB contrast off, no
		/// on-device inspection). It then overrides those options per interface type and picks a
		/// constructor overload by concrete type. Any interface that is not Dolphin, OrcaPCM or
		/// OrcaBTM leads to an exception.
		/// </summary>
		private SCFMicroscope CreateDeviceFromInterface(IMicroscopeDevInterface devInterface)
		{
			SCFMicroscope device = null;

            // Setup our options...
            SCFMicroscopeOptions options = new SCFMicroscopeOptions(true, ImageContrast.contrastAuto, LiveVideoParameters.videoDELTA, true, true);
            options.DeviceAutoCenter = false;
            options.EnhanceUSBContrast = ImageContrast.contrastOff;
            options.PerformInspectionOnDevice = false;

            options.UsePInvokeHoleFinder = true;

            if (devInterface is OrcaBTMDevInterface)
            {
                var fam = ((OrcaBTMDevInterface)devInterface).DeviceFamily;
                var type = ((OrcaBTMDevInterface)devInterface).DeviceType;

                // A DermCamera or Attenuator family, or a DermCamera device type, turns
                // auto-center, auto contrast and on-device inspection back on.
                if (fam == Devices.DeviceFamily.DermCamera || fam == Devices.DeviceFamily.Attenuator || type == SCFDeviceType.DermCamera)
                {
                    options.DeviceAutoCenter = true;
                    options.EnhanceUSBContrast = ImageContrast.contrastAuto;
                    options.PerformInspectionOnDevice = true;
                }
            }

            // Disable auto center for P5000i in Bluetooth platform (to fix LabView automation failures)...
            if (EVTARA.FIT.FiberChek.FCProEnvironment.IsBTEdition && devInterface is DolphinDevInterface)
            {
                // Auto-center here is the inverse of the setting, so P5000iHostAutoCenter = true
                // gives DeviceAutoCenter = false.
                options.DeviceAutoCenter = !EVTARA.FIT.FiberChek.FCProEnvironment.GetBool("P5000iHostAutoCenter");
            }

            if (devInterface is DolphinDevInterface || devInterface is OrcaPCMDevInterface)
            {
                device = new SCFMicroscope(devInterface.Cast<SCFDeviceInterfaceBase>(), options, this._micSettingsStore);
            }

            if (devInterface is OrcaBTMDevInterface)
            {
                device = new SCFMicroscope(devInterface.Cast<OrcaBTMDevInterface>(), options, this._micSettingsStore);
            }

			if (device == null)
			{
				throw new Exception("Could not find an appropriate MicroscopeBase implementation for the given IMicroscopeDevInterface.");
			}

			return device;
		}

		/// <summary>
		/// A microscope is built and given a profile store even when the interface is not
		/// connected, but it enters the set only if the interface reports connected. A later
		/// arrival of the same key is then tried again, because nothing was stored.
		/// </summary>
		private void AddDeviceImpl(IMicroscopeDevInterface devInt)
		{
            if (!Items.ContainsKey(devInt.ConnectionPathID))
			{
				var device = CreateDeviceFromInterface(devInt);

				// Set profile store for 4D...
				if (device.DeviceFamily == Devices.DeviceFamily.Dolphin)
				{
					device.ProfileStore = _profileStoreMap.GetStore(device);
				}

                if (devInt.IsConnected) //only add device if it's connected, device might go away from umbilical switching back and forth. 
			    {
				    base.AddItem(device);
                }
			}
		}

		/// <summary>
		/// Does nothing for an unknown key. The item is taken out of the set before it is disposed,
		/// so the set never holds a disposed microscope.
		/// </summary>
		private void RemoveDeviceImpl(IMicroscopeDevInterface devInt)
		{
			if (Items.ContainsKey(devInt.ConnectionPathID))
			{
				IMicroscope device = Items[devInt.ConnectionPathID];
				RemoveItem(device);
			    var disp = device as IDisposable;
			    if (disp != null)
			    {
			        disp.Dispose();
			    }
			}
		}
	}
}
