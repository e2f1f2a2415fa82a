/*
 * Reads stored Tier 1 MFR results from the device. GetWavelengthResult runs the
 * "GetWavelengthResult" device function and waits; Tier1MFRAppMessageProcessor turns that request
 * into ":TIER1MFR:STOR:RD? ..." and parses the key-value reply into an MPOOpmResult that also
 * keeps the raw text. GetMeasurements reads every storage name of a project and wraps each result
 * in a Tier1MFRMeasurement. Dispose undoes the processor registration made by the constructor.
 */
using System;
using System.Collections.Generic;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using Log = EVTARA.FIT.Logging.LoggingService;

using EVTARA.FIT.ENI;
using EVTARA.FIT.ENI.TIER1;

using log4net;

namespace EVTARA.FIT.ENI
{
    public class Tier1MFRApp : StorageApp, IDisposable, ITier1MFRApp
    {
        /// <summary>
        /// _msgProc is created and registered only when the app is supported.
        /// </summary>
        public Tier1MFRApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, bool isSupported)
            : base(parentDevice, deviceInterface, "TIER1MFR", isSupported)
        {
            _getWaveResultFunc = new DeviceFunction<MPOOpmResult, StorageName>("GetWavelengthResult", _deviceInterface);
            if(isSupported)
            {
                _msgProc = new Tier1MFRAppMessageProcessor();
                deviceInterface.AddMessageProcessor(_msgProc);
                RegisterAllMembers(typeof(Tier1MFRApp));
                if(parentDevice != null) parentDevice.RegisterForErrorInfo(this, typeof(Tier1MFRApp));
            }
        }

        /// <summary>
        /// The logger is named from the app's Name with "App" appended.
        /// </summary>
        protected override string GetLoggerName()
        {
            return this.Name + "App";
        }

        #region ITier1MFRApp Members

        public MPOOpmResult GetWavelengthResult(StorageName name)
        {
            // A missing project falls back to the currently selected project.
            if(name.Project == null) name.Project = this.SelectedProjectName;
            MPOOpmResult reading;
            // Fails on timeout or on a null parse result. The identity fields of the result are
            // taken from the request.
            if(_getWaveResultFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out reading, name) && (reading != null))
            {
                reading.ProjectName = name.Project;
                reading.FiberID = name.FiberID;
                reading.InternalID = name.InternalID;
                return reading;
            }
            else
            {
                string msg = string.Format("Timed out getting wavelength result for storage name \"{0}\"", name.ToString());
                Logger.Warn(msg);
                return null;
            }
        }
        
        //stops at the first name that could not be read,
        //results may be incomplete in that case
        public IList<Tier1MFRMeasurement> GetMeasurements(string projectName)
        {
            IList<StorageName> names = GetStorageNames(projectName);
            List<MPOOpmResult> singleResults = new List<MPOOpmResult>();
            foreach(StorageName name in names)
            {
                MPOOpmResult result = GetWavelengthResult(name);
                if(result == null)
                {
                    break;
                }
                singleResults.Add(result); 
            }
            // Each result collected so far is wrapped one-to-one, keeping storage-name order.
            return Collate(singleResults);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Removes the processor registered in the constructor, then detaches from the device
        /// interface.
        /// </summary>
        public void Dispose()
        {
            _eniDevInt.RemoveMessageProcessor(_msgProc);
            DetatchDeviceInterface();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Never receives null elements from GetMeasurements, which stops before adding a failed
        /// result. A null element would make the Tier1MFRMeasurement constructor throw.
        /// </summary>
        internal static IList<Tier1MFRMeasurement> Collate(IList<MPOOpmResult> mpoOpmResult)
        {
            List<Tier1MFRMeasurement> rslt = new List<Tier1MFRMeasurement>();
            foreach(MPOOpmResult oReult in mpoOpmResult)
            {
                rslt.Add(new Tier1MFRMeasurement(oReult));
            }
            return rslt;
        }

        private DeviceFunction<MPOOpmResult, StorageName> _getWaveResultFunc;
        private Tier1MFRAppMessageProcessor _msgProc;

        #endregion
    }


    public class Tier1MFRAppMessageProcessor : MessageProcessorBase
    {
        public Tier1MFRAppMessageProcessor()
            : base("TIER1MFR")
        {
        }

        /// <summary>
        /// This static field hides the base class's Logger property inside this class, so these log
        /// calls use a logger named after the type rather than the base's instance logger.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger(typeof(Tier1MFRAppMessageProcessor));

        #region MessageProcessor Members (DeviceMessage <-> InterfaceMessage Conversion)

        #region Output

        protected override void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery)
        {
            deviceMsgString = null;
            isQuery = false;

            switch(msgType)
            {
                case "GetWavelengthResult":
                    isQuery = true;

                    StorageName name = (StorageName)payload;
                    // Project "P1", fiber "F2" and ID "3" give :STOR:RD? "P1","F2","3", prefixed
                    // with ":TIER1MFR" by the base class.
                    deviceMsgString = string.Format(":STOR:RD? \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    Logger.DebugFormat("ProcessOutputMessage: deviceMsgString = {0}", deviceMsgString);
                    break;
	
            }
        }

        #endregion

        #region Input

        protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload)
        {
            payload = null;

            switch(msgType)
            {
                case "GetWavelengthResult":
                    Logger.DebugFormat("ProcessInputMessage: deviceMsgString = {0}", deviceMsgString);
                    IDictionary<string, string> reading = ENIUtils.ParseKeyValuePairs(deviceMsgString);
                    MPOOpmResult oReading = new MPOOpmResult();
                    oReading.PopulateFrom(reading);
                    // Keeps the reply text as passed in after the base class has trimmed line
                    // endings and enclosing quotes.
                    oReading.OriginalString = deviceMsgString;
                    payload = oReading;
                    break;
            }
        }

        #endregion
    
        #endregion
    }
}
