/*
 * Wraps an optical power meter as an import data-storage source, and the constructor throws for
 * any device type other than the three it lists. It subscribes to the meter's PropertyChanged and
 * passes on only DisplayName changes. Dispose removes that handler and clears the device
 * reference, so DisplayName must not be read after Dispose.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMDataStorageDevice
        : IDataStorageDevice
    {
        /// <summary>
        /// The wrapped meter. It is set once in the constructor and cleared by Dispose.
        /// </summary>
        IOPMDevice _device;

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public OPMDataStorageDevice(IOPMDevice device)
        {
            if(device == null)
            {
                throw new ArgumentNullException("device");
            }

            if(device.DeviceType != DeviceType.POWERPRO && device.DeviceType != DeviceType.PowerChek
                && device.DeviceType != DeviceType.MasterORCA)
            {
                throw new ArgumentException("The given device does not support data storage.");
            }

            _device = device;

            // attach to events
            if (device != null)
            {
                device.PropertyChanged += device_PropertyChanged;
            }
        }

        /// <summary>
        /// Other property changes on the meter are ignored, so listeners of this wrapper see only
        /// renames.
        /// </summary>
        void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayName")
            {
                NotifyPropertyChanged("DisplayName");
            }
        }

        #region IDataStorageDevice Members

        /// <summary>
        /// Returns the interface type rather than the meter's runtime class, so every wrapper
        /// reports the same key.
        /// </summary>
        public Type SpecificDeviceTypeKey
        {
            get { return typeof(IOPMDevice); }
        }

        public object ActualDevice
        {
            get { return _device; }
        }

        public string DisplayName
        {
            get { return _device.DisplayName; }
        }

        /// <summary>
        /// Removing the handler stops the meter's event list from keeping this wrapper reachable
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_device != null)
            {
                if (_device != null)
                {
                    _device.PropertyChanged -= device_PropertyChanged;
                }
                _device = null;
            }
        }
        #endregion IDataStorageDevice Members
    }
}
