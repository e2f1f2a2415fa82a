/*
 * Exposes the device's storage application: listing and selecting projects, listing the stored
 * items of the selected project, and deleting items, projects or everything. Each property and
 * command is registered under the app name plus a suffix such as ".ProjectNames", which
 * StorageAppMessageProcessor splits apart to choose the device command. The command set for
 * projects is fixed once at construction from the firmware version. Reads return an empty array
 * after a failed read, and the delete calls report success by checking the cached error info after
 * executing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// The Storage application device interface.
    /// </summary>
    public class StorageApp : DeviceAppBase, IStorageApp
    {
        /// <summary>
        /// Built once per instance, but only added to the device interface when the app is
        /// supported.
        /// </summary>
        protected StorageAppMessageProcessor _storageAppMsgProc;

        protected Devices.ReadOnlyDeviceProperty<IList<string>> _projectNames;
        protected Devices.DeviceProperty<string> _selectedProjectName;
        protected Devices.ReadOnlyDeviceProperty<IList<StorageName>> _currentStorageNames;

        protected Devices.DeviceCommand<StorageName> _deleteItemCmd;
        protected Devices.DeviceCommand<string> _deleteProjectCmd;
        protected Devices.DeviceCommand _deleteAllCmd;

        public const int STORAGE_REQUEST_TIMEOUT = 2000;
        /// <summary>
        /// The result is passed into the message processor at construction, so firmware 1.28 and
        /// later gets the :SYSTEM:PROJ project commands for the life of this object.
        /// </summary>
        public static bool IsNewStorageSystem(string deviceFirmwareVersion)
        {
            // Digits and dots are kept and everything else is dropped, so "V1.30b" compares as
            // 1.30 against 1.28; a string left with no digits makes the Version constructor
            // throw.
            return new Version(Regex.Replace(deviceFirmwareVersion, @"[^0-9.]", "")) >= new Version(1, 28);
        }

        public StorageApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string name, bool isSupported)
            : base(parentDevice, deviceInterface, name, isSupported)
        {
            _storageAppMsgProc = new StorageAppMessageProcessor(name, IsNewStorageSystem(parentDevice.FirmwareVersion));

            _projectNames = new Devices.ReadOnlyDeviceProperty<IList<string>>("ProjectNames", name + ".ProjectNames",
                _deviceInterface, _abortAllWaitingHandle);
            _selectedProjectName = new Devices.DeviceProperty<string>("SelectedProjectName", name + ".SelectedProjectName",
                _deviceInterface, _abortAllWaitingHandle);
            _currentStorageNames = new Devices.ReadOnlyDeviceProperty<IList<StorageName>>("CurrentStorageNames", name + ".CurrentStorageNames",
                _deviceInterface, _abortAllWaitingHandle);
            _deleteItemCmd= new Devices.DeviceCommand<StorageName>(name + ".DeleteItem", _deviceInterface, _abortAllWaitingHandle);
            _deleteProjectCmd = new Devices.DeviceCommand<string>(name + ".DeleteProject", _deviceInterface, _abortAllWaitingHandle);
            _deleteAllCmd = new Devices.DeviceCommand(name + ".DeleteAll", _deviceInterface, _abortAllWaitingHandle);

            // The members above are created either way, but when unsupported the message processor
            // is never added to the interface and the members are never registered.
            if (isSupported) {
                deviceInterface.AddMessageProcessor(_storageAppMsgProc);
                RegisterAllMembers(typeof(StorageApp));

                // Register to receive device's errorInfo fault notification.
                if ((parentDevice != null))
                    parentDevice.RegisterForErrorInfo(this, typeof(StorageApp));
            }
        }

        public virtual IList<string> GetProjectNames()
        {
            IList<string> projectNames;
            // A failed read gives an empty array rather than null, so callers can always enumerate
            // the result.
            if (!_projectNames.GetValue(TIMEOUT_DEFAULT, out projectNames)) {
                Logger.Warn("Timed out getting project names.");
                projectNames = new string[0];
            }
            return projectNames;
        }

        public virtual string SelectedProjectName
        {
            get
            {
                string result;
                if (!_selectedProjectName.GetValue(TIMEOUT_DEFAULT, out result)) {
                    Logger.Warn("Timed out getting selected project name.");
                }
                return result;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                var projectNames = GetProjectNames();
                // An empty project list skips the membership check, so any non-null name is then
                // accepted; the bool returned by SetSelectedProjectName is discarded.
                if (!projectNames.Contains(value) && projectNames.Any())
                    throw new ArgumentException(
                        string.Format("\"{0}\" is not an existing project name.", value));
                SetSelectedProjectName(value);
            }
        }

        /// <summary>
        /// Sends the new name and reads the property back, returning true only when the device
        /// echoes exactly the same name; the read-back waits with WaitTimeOut.Forever instead of
        /// TIMEOUT_DEFAULT.
        /// </summary>
        protected virtual bool SetSelectedProjectName(string name)
        {
            _selectedProjectName.RequestSetValue(name);
            string storageName = string.Empty;
            _selectedProjectName.GetValue(Devices.WaitTimeOut.Forever, out storageName);
            return storageName == name;
        }

        /// <summary>
        /// Changes the device's selected project as a side effect and does not check the name
        /// against the project list; if the read-back doesn't match, an empty array is returned
        /// without querying names.
        /// </summary>
        public virtual IList<StorageName> GetStorageNames(string projectName)
        {
            if (SetSelectedProjectName(projectName))
                return GetCurrentStorageNames();
            else
                return new StorageName[0];
        }

        public virtual IList<StorageName> GetCurrentStorageNames()
        {
            // Read before the names so that each returned entry can be stamped with this project,
            // at the cost of an extra query per call.
            string projectName = SelectedProjectName;
            IList<StorageName> storageNames;
            // A null list is handled like a failed read, falling into the same warning and empty
            // result.
            if (_currentStorageNames.GetValue(Devices.WaitTimeOut.Forever, out storageNames) && storageNames != null) {
                foreach (var s in storageNames) {
                    s.Project = projectName;
                }
            }
            else {
                Logger.Warn("Timed out getting current storage names.");
                storageNames = new StorageName[0];
            }
            return storageNames;
        }

        /// <summary>
        /// The result comes from LastErrorCached right after Execute, so any value other than
        /// ErrorInfo.NoError gives false.
        /// </summary>
        public virtual bool DeleteItem(StorageName name)
        {
            _deleteItemCmd.Execute(name);
            return (LastErrorCached == ErrorInfo.NoError);
        }

        public virtual bool DeleteProject(string projectName)
        {
            _deleteProjectCmd.Execute(projectName);
            return (LastErrorCached == ErrorInfo.NoError);
        }

        public virtual bool DeleteAll()
        {
            _deleteAllCmd.Execute();
            return (LastErrorCached == ErrorInfo.NoError);
        }
    }
}
