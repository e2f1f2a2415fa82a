using System;
using System.Collections.Generic;

using EVTARA.FIT.Devices;
using EVTARA.FIT.ENI.TIER1;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Driver of the Tier 1 app: reads the stored wavelength results and pairs them into measurements.
    /// </summary>
    public class Tier1App : StorageApp, IDisposable, ITier1App
    {
        public Tier1App(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, bool isSupported)
            : base(parentDevice, deviceInterface, "TIER1", isSupported)
        {
            _getWaveResultFunc = new DeviceFunction<WavelengthResult, StorageName>(Tier1AppMessageTypes.GetWavelengthResult, _deviceInterface);
            if(isSupported)
            {
                _msgProc = new Tier1AppMessageProcessor();
                deviceInterface.AddMessageProcessor(_msgProc);
                RegisterAllMembers(typeof(Tier1App));
                if(parentDevice != null) parentDevice.RegisterForErrorInfo(this, typeof(Tier1App));
            }
        }

        protected override string GetLoggerName()
        {
            return this.Name + "App";
        }

        #region ITier1App Members

        /// <summary>
        /// A null project is filled in with the selected project. A failed or empty reply is logged
        /// and returns null.
        /// </summary>
        public WavelengthResult GetWavelengthResult(StorageName name)
        {
            if(name.Project == null) name.Project = this.SelectedProjectName;
            WavelengthResult reading;
            if(_getWaveResultFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out reading, name) && (reading != null))
            {
                reading.ProjectName = name.Project;
                reading.FiberID = name.FiberID;
                reading.InternalID = name.InternalID;
                return reading;
            }
            Logger.Warn(string.Format("Timed out getting wavelength result for storage name \"{0}\"", name.ToString()));
            return null;
        }

        /// <summary>
        /// Stops at the first name that could not be read, so the results may be incomplete.
        /// </summary>
        public IList<Tier1Measurement> GetMeasurements(string projectName)
        {
            List<WavelengthResult> singleResults = new List<WavelengthResult>();
            foreach(StorageName name in GetStorageNames(projectName))
            {
                WavelengthResult result = GetWavelengthResult(name);
                if(result == null)
                {
                    break;
                }
                singleResults.Add(result);
            }
            return Collate(singleResults);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _eniDevInt.RemoveMessageProcessor(_msgProc);
            DetatchDeviceInterface();
        }

        #endregion

        /// <summary>
        /// Pairs the results of one test: a result joins the measurement before it when it has the
        /// same fiber ID, the other wavelength suffix, and that measurement has no second wavelength yet.
        /// Otherwise it starts a new measurement. The order of the measurements is that of the results.
        /// </summary>
        internal static IList<Tier1Measurement> Collate(IList<WavelengthResult> results)
        {
            List<Tier1Measurement> rslt = new List<Tier1Measurement>();
            foreach(WavelengthResult result in results)
            {
                Tier1Measurement last = rslt.Count > 0 ? rslt[rslt.Count - 1] : null;
                if(last != null && last.Wavelength2 == null && last.FiberID == result.FiberID
                    && last.Wavelength1.WavelengthSuffix != result.WavelengthSuffix)
                {
                    // The lower wavelength suffix is the first wavelength, whatever the order of storage.
                    if(result.WavelengthSuffix < last.Wavelength1.WavelengthSuffix)
                    {
                        last.Wavelength2 = last.Wavelength1;
                        last.Wavelength1 = result;
                    }
                    else
                    {
                        last.Wavelength2 = result;
                    }
                }
                else
                {
                    rslt.Add(new Tier1Measurement(result));
                }
            }
            return rslt;
        }

        private DeviceFunction<WavelengthResult, StorageName> _getWaveResultFunc;
        private Tier1AppMessageProcessor _msgProc;
    }


    public class Tier1AppMessageProcessor : MessageProcessorBase
    {
        public Tier1AppMessageProcessor()
            : base("TIER1")
        {
        }

        protected override void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery)
        {
            deviceMsgString = null;
            isQuery = false;

            switch(msgType)
            {
                case Tier1AppMessageTypes.GetWavelengthResult:
                    isQuery = true;
                    StorageName name = (StorageName)payload;
                    deviceMsgString = string.Format(":STOR:RD? \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    Logger.DebugFormat("ProcessOutputMessage: deviceMsgString = {0}", deviceMsgString);
                    break;
            }
        }

        protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload)
        {
            payload = null;

            switch(msgType)
            {
                case Tier1AppMessageTypes.GetWavelengthResult:
                    WavelengthResult result = new WavelengthResult();
                    result.PopulateFrom(ENIUtils.ParseKeyValuePairs(deviceMsgString));
                    // The raw reply is kept with the parsed result (016 saves it as a .t1olt file).
                    result.OriginalString = deviceMsgString;
                    payload = result;
                    break;
            }
        }
    }
}
