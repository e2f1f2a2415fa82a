/*
 * Wraps a microscope for automation clients, passing most properties straight to the source
 * microscope. DisplayName and Exposure changes on the source are republished as DisplayName and
 * CurrentExposure. FixedName is captured from ShortName once at construction, while DisplayName is
 * read live on each access. GetConfig creates a fresh MicroscopeConfigImpl on every call, and
 * CommitConfig accepts only that type and commits it. The two counter queries return -1 when the
 * source is not an SCFMicroscope or the read reports failure.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using EVTARA.FIT.FiberChek.Microscopes;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    internal class MicroscopeImpl : MarshalByRefObject, IMicroscope
    {
        IUnityContainer _container;

        /// <summary>
        /// FixedName is a snapshot, so later changes to ShortName are not reflected.
        /// </summary>
        public MicroscopeImpl(EVTARA.FIT.FiberChek.Microscopes.IMicroscope source,IUnityContainer container)
        {
            Source = source;
            FixedName = Source.ShortName;

            source.PropertyChanged += source_PropertyChanged;
            _container = container;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            var temp = PropertyChanged;
            if (temp != null)
                temp.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public EVTARA.FIT.FiberChek.Microscopes.IMicroscope Source { get; private set; }

        /// <summary>
        /// Only DisplayName and Exposure are relayed; Exposure is renamed CurrentExposure to match
        /// the property here, and other names return early.
        /// </summary>
        void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayName")
                NotifyPropertyChanged("DisplayName");

            if (e.PropertyName != "DisplayName" && e.PropertyName != "Exposure")
                return;

            if (e.PropertyName == "DisplayName")
                NotifyPropertyChanged(e.PropertyName);
            else
                NotifyPropertyChanged("CurrentExposure");
        }

        #region MicroscopeImpl Members

        /// <summary>
        /// Returns the display name of the microscope.
        /// </summary>
        /// <returns>IMicroscope.DisplayName</returns>
        public override string ToString()
        {
            return DisplayName;
        }

        public string DisplayName
        {
            get { return Source.DisplayName; }
        }

        public string FixedName 
        { 
            get; 
            private set; 
        }

        public string SerialNumber
        {
            get { return Source.SerialNumber; }
        }

        public EVTARADeviceClass DeviceClass
        {
            get { return EVTARADeviceClass.jdC_Microscope; }
        }

        public Version FirmwareVersion
        {
            get { return Source.CurrentFirmware; }
        }

        public string FullName
        {
            get { return Source.FullName; }
        }

        /// <summary>
        /// Basically this returns a collection of Profiles,Calibrations available on the microscope.
        /// Additionally user can remove/reorder profiles using the collection of Profiles resulted from this method.
        /// </summary>
        /// <returns>Returns the available profiles/calibrations.</returns>
        public IMicroscopeConfiguration GetConfig()
        {
            AutomationUstats.RecordAPICall();
            // A new object is created on each call, so changes must be committed through the same
            // instance they were made on.
            return new MicroscopeConfigImpl(Source, _container);
        }


        /// <summary>
        /// This can be used to write back the profiles/calibrations in the MicroscopeConfiguration to the actual device.
        /// </summary>
        /// <param name="config">The configuration.<seealso cref="EVTARA.FIT.FiberChek.Automation.IMicroscope.GetConfig"/></param>
        public void CommitConfig(IMicroscopeConfiguration config)
        {
            AutomationUstats.RecordAPICall();
            MicroscopeConfigImpl impl = config as MicroscopeConfigImpl;
            // Any other implementation, including null, throws ArgumentException before anything
            // is committed.
            if (!(config is MicroscopeConfigImpl))
                throw new ArgumentException("The argument is not the correct type.");
            impl.CommitChanges();
        }


        /// <summary>
        /// Three cases: no frame yet gives an all-zero 256-bin histogram; a frame with its own
        /// histogram returns it; otherwise bins are computed from the frame's image bytes.
        /// </summary>
        public IHistogram GetCurrentImageHistogram()
        {
            if(Source.LastLiveFrame == null)
                return new Histogram(new uint[256]);

            if (Source.LastLiveFrame.Histogram != null)
                return Source.LastLiveFrame.Histogram;

            return new Histogram(Histogram.GetBins(Source.LastLiveFrame.ImageBytes));
        }


        public double CurrentExposure
        {
            get { return Source.Exposure; }
            // The new value goes to the source; its Exposure change notification is what raises
            // CurrentExposure here.
            set { Source.Exposure = value; }
        }

        public int GetAutoFocusCount()
        {
            // -1 is returned unless the source is an SCFMicroscope and GetAutoFocusCount reports
            // success.
            int nCount = -1;

            SCFMicroscope micCast = Source as SCFMicroscope;
            int count;
            if (micCast != null && micCast.GetAutoFocusCount(out count))
                nCount = count;

            return nCount;
        }

        public long GetFocusMotorStepCount()
        {
            // Same -1 fallback as GetAutoFocusCount, held as a long.
            long nCount = -1L;

            SCFMicroscope micCast = Source as SCFMicroscope;
            long count;
            if (micCast != null && micCast.GetFocusMotorStepCount(out count))
                nCount = count;

            return nCount;
        }

        #endregion
    }


}
