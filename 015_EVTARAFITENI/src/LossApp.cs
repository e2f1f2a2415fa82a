/*
 * Gives a loss app access to stored loss readings. GetReading runs the "GetLossReading" device
 * function and waits; LossAppMessageProcessor turns that request into a storage read query and
 * parses the key-value reply into a LossReading. Because MessageProcessorBase prefixes the app
 * name, the default app sends ":LOSS:STOR:RD? ...". GetReadings reads each storage name of a
 * project in turn.
 */
using System.Collections.Generic;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using Log = EVTARA.FIT.Logging.LoggingService;

namespace EVTARA.FIT.ENI
{
    public class LossApp : StorageApp, ILossApp
    {
        public LossApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface)
            : this(parentDevice, deviceInterface, "LOSS", true)
        {
        }

        /// <summary>
        /// When not supported, the device function still exists, but no processor is registered to
        /// translate its request.
        /// </summary>
        public LossApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string appName, bool isSupported)
            : base(parentDevice, deviceInterface, appName, isSupported)
        {
            _getReadingFunc = new DeviceFunction<LossReading, StorageName>("GetLossReading", _deviceInterface);
            if(isSupported)
            {
                deviceInterface.AddMessageProcessor(new LossAppMessageProcessor(appName));
                RegisterAllMembers(typeof(LossApp));
                if(parentDevice != null) parentDevice.RegisterForErrorInfo(this, typeof(LossApp));
            }
        }

        public LossReading GetReading(StorageName name)
        {
            // A missing project falls back to the currently selected project.
            if (name.Project == null) name.Project = this.SelectedProjectName;
            LossReading reading;
            // Fails both on timeout and on a null parse result. Project, fiber and internal ID are
            // taken from the request, overriding whatever the reply held.
            if (_getReadingFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out reading, name) && reading != null)
            {
                reading.ProjectName = name.Project;
                reading.FiberID = name.FiberID;
                reading.InternalID = name.InternalID;
                return reading;
            }
            else
            {
                string msg = string.Format("Timed out getting reading for storage name \"{0}\"", name.ToString());
                Logger.Warn(msg);
                return null;
            }
        }

        /// <summary>
        /// Stops at the first name that cannot be read and returns the readings gathered so far, in
        /// storage-name order.
        /// </summary>
        public IList<LossReading> GetReadings(string projectName)
        {
            IList<StorageName> names = GetStorageNames(projectName);
            List<LossReading> singleResults = new List<LossReading>();
            foreach (StorageName name in names)
            {
                LossReading result = GetReading(name);
                if (result == null)
                {
                    break;
                }
                singleResults.Add(result);
            }
            return singleResults;
        }

        private DeviceFunction<LossReading, StorageName> _getReadingFunc;
    }


    public class LossAppMessageProcessor : MessageProcessorBase
    {
        public LossAppMessageProcessor()
            : base("LOSS")
        {
        }

        public LossAppMessageProcessor(string appName)
            : base(appName)
        {
        }

        #region MessageProcessor Members (DeviceMessage <-> InterfaceMessage Conversion)

        #region Output

        /// <summary>
        /// Only "GetLossReading" produces a string; any other type leaves it null, so nothing is
        /// sent.
        /// </summary>
        protected override void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery)
        {
            deviceMsgString = null;
            isQuery = false;

            switch(msgType)
            {
                case "GetLossReading":
                    isQuery = true;
                    StorageName name = (StorageName)payload;
                    // Project "P1", fiber "F2" and ID "3" give :STOR:RD? "P1","F2","3", with the
                    // ":LOSS" prefix added by the base class.
                    deviceMsgString = string.Format(":STOR:RD? \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    break;
	
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Other message types leave the payload null, so the base class raises no interface
        /// message.
        /// </summary>
        protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload)
        {
            payload = null;

            switch(msgType)
            {
                case "GetLossReading":
                    IDictionary<string, string> reading = ENIUtils.ParseKeyValuePairs(deviceMsgString);
                    LossReading lReading = new LossReading();
                    lReading.PopulateFrom(reading);
                    payload = lReading;
                    break;
            }
        }

        #endregion
    
        #endregion
    }
}
