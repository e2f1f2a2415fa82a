using EVTARA.FIT.Applications;
using EVTARA.FIT.ENI;
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Wraps an ENI device host so the application can show it and list it as a data-storage device
    /// under the host's interface type.
    /// </summary>
    public class ENIDevice2 : IENIDevice2, EVTARA.FIT.FiberChek.Application.Import.IDataStorageDevice
    {
        private string _displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Constructors

        /// <summary>
        /// Initialized new instance of ENIDevice
        /// </summary>
        /// <param name="deviceHost">ENI Device Host</param>
        public ENIDevice2(EVTARA.FIT.ENI.IENIDeviceHost deviceHost)
        {
            // Every other member reads the host, so a null host is rejected here rather than
            // failing later on first use.
            if(deviceHost == null)
            {
                throw new ArgumentNullException("deviceHost");
            }

            this.Device = deviceHost;
            // The display name starts as the host's model and can be renamed later without
            // touching the host itself.
            _displayName = deviceHost.Model;
        }

        #endregion

        #region IENIDevice Implementation

        /// <summary>
        /// ENI Controller Device
        /// </summary>
        public EVTARA.FIT.ENI.IENIDeviceHost Device
        {
            get;
            private set;
        }

        /// <summary>
        /// The device's key type for the *IGenericDeviceStore
        /// </summary>
        public Type SpecificDeviceTypeKey
        {
            // Keyed by the host interface, not by this wrapper, so a device store resolves it with
            // the same key it uses for the bare host.
            get { return typeof(EVTARA.FIT.ENI.IENIDeviceHost); }
        }

        /// <summary>
        /// The actual device
        /// </summary>
        public object ActualDevice
        {
            get { return this.Device; }
        }

        /// <summary>
        /// User-facing devices shall implement this for default disp name 
        /// and displayed text when empty
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                // Setting the same name again raises no PropertyChanged, which keeps bound views
                // from refreshing for nothing.
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        #endregion
    }
}
