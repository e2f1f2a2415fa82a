/*
 * Exposes live-microscope controls to remote automation clients by forwarding each call to a
 * command on ILiveMicroscopeControls and relaying state changes back as events. The constructor
 * subscribes to CanExecuteChanged on the wrapped commands, to the controls' PropertyChanged and to
 * the selector's PropertyChanged. Those handlers turn what they receive into a "Can…" name or a
 * property name and raise both PropertyChanged and PropertyChangedRemote through
 * NotifyPropertyChanged. The SelectedMicroscope setter moves the AutoFocusEvent subscription from
 * the old microscope to the new one, so FocusMotorEvent reflects only the currently selected
 * microscope, with its error code mapped to an AutoFocusStatus. Public calls and Can… queries also
 * record usage through AutomationUstats.
 */
using System;
using System.Linq;
using System.Text;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Graphix;
using MagType = EVTARA.FIT.FiberChek.MagnificationType;
using System.Drawing;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
#pragma warning disable 67
    class LiveImageControlsImpl : MarshalByRefObject, ILiveImageControls
    {
        IMicroscopeSelector _micSelector;
        ILiveMicroscopeControls _liveMicControls;
        IFocusMetricsSource _focusMetrics;
        /// <summary>
        /// Microscope whose AutoFocusEvent is currently subscribed; it is kept in step with the
        /// selector only through the SelectedMicroscope property.
        /// </summary>
        EVTARA.FIT.FiberChek.Microscopes.IMicroscope _selectedMic;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<RemotePropertyChangedEventArgs> PropertyChangedRemote; 
        
        /// <summary>
        /// Raises the local event directly and the remote event through EventHelper.Raise, both
        /// with the same property name, so local and remote listeners see identical names.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            if(PropertyChanged!=null)
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            if (PropertyChangedRemote != null)
                EventHelper.Raise(ref PropertyChangedRemote, this, new RemotePropertyChangedEventArgs(propertyName));
        }

        public LiveImageControlsImpl(IMicroscopeSelector micSelector,
            ILiveMicroscopeControls liveMicControls, IFocusMetricsSource focusMetrics)
        {
            _micSelector = micSelector;
            _liveMicControls = liveMicControls;
            _focusMetrics = focusMetrics;


            //Hook all interesting command CanExecuteChanged to our path
            _liveMicControls.SetMagnification.CanExecuteChanged += cmd_CanExecuteChanged;
            _liveMicControls.SetIsAutoCenterOn.CanExecuteChanged += cmd_CanExecuteChanged;
            _liveMicControls.RunAutoFocus.CanExecuteChanged += cmd_CanExecuteChanged;
            _liveMicControls.MoveFocusMotor.CanExecuteChanged += cmd_CanExecuteChanged;
            _liveMicControls.PanViewCenter.CanExecuteChanged += cmd_CanExecuteChanged;
            _liveMicControls.SetViewCenter.CanExecuteChanged += cmd_CanExecuteChanged;
            _liveMicControls.ChamferFocus.CanExecuteChanged += cmd_CanExecuteChanged;

            //If microscope controls change their own prop values, run them through here
            _liveMicControls.PropertyChanged += controls_PropertyChanged;
            //Listen for changes to our selected mic
            _micSelector.PropertyChanged += micSelector_PropertyChanged;

            // Assigning through the property rather than the field runs the setter, which
            // subscribes to AutoFocusEvent of the initially selected microscope; the field starts
            // as null, so any non-null initial microscope is hooked.
            SelectedMicroscope = _micSelector.SelectedMicroscope;           
        }

        /// <summary>
        /// Unboxes a MagType and returns its Convert() result boxed; a null input is returned
        /// unchanged, so the cast never runs on null.
        /// </summary>
        object rightToLeft_MagConvert(object mag)
        {
            if(mag!=null)
                return ((MagType)mag).Convert();
            return mag;
        }

        /// <summary>
        /// Senders that are not ICATCommandBase are ignored. The command's Name picks the case, and
        /// a matching name is republished with a "Can" prefix, e.g. a command named "RunAutoFocus"
        /// raises "CanRunAutoFocus", which matches the CanRunAutoFocus property below; names not
        /// listed raise nothing.
        /// </summary>
        void cmd_CanExecuteChanged(object sender, EventArgs e)
        {
            var cmd = sender as ICATCommandBase;
            if (cmd == null)
                return;

            string cmdName = cmd.Name;
            switch (cmdName)
            {
                case "SetMagnification":
                case "SetIsAutoCenterOn":
                case "RunAutoFocus":
                case "MoveFocusMotor":
                case "PanViewport":
                case "ZoomIn":
                case "ChamferFocus":
                    NotifyPropertyChanged("Can" + cmd.Name);
                break;
            }
            
        }

        /// <summary>
        /// Only Magnification and IsAutoCenterOn are forwarded, under the same names as the
        /// properties of this class that read them.
        /// </summary>
        void controls_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Magnification":
                case "IsAutoCenterOn":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Other property changes on the selector are ignored; only a new selection moves the
        /// AutoFocusEvent subscription.
        /// </summary>
        void micSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName=="SelectedMicroscope")
                SelectedMicroscope = _micSelector.SelectedMicroscope;
        }

        EVTARA.FIT.FiberChek.Microscopes.IMicroscope SelectedMicroscope
        {
            get { return _selectedMic; }
            set
            {
                // Detaches from the previous microscope before attaching to the new one, so a
                // replaced microscope no longer reaches FocusMotorEvent here; null on either side
                // skips that half.
                if (_selectedMic != value)
                {
                    if (_selectedMic != null)
                        _selectedMic.AutoFocusEvent -= selectedMic_AutoFocusEvent;
                    _selectedMic = value;
                    if (_selectedMic != null)
                        _selectedMic.AutoFocusEvent += selectedMic_AutoFocusEvent;
                }
            }
        }

        void selectedMic_AutoFocusEvent(object sender, AutoFocusEventArgs e)
        {
            // With no subscribers nothing is converted or raised.
            if (FocusMotorEvent != null)
            {
                // Numeric cast, so the focus event type is carried over by its underlying value.
                FocusMotorEventType type = (FocusMotorEventType)e.EventType;
                // Maps each known error code to a status; any other code, including one added
                // later, falls through to afsCanceled.
                var status = ((e.ErrorCode == ErrorCode.Success) ? AutoFocusStatus.afsSucceeded :
                        (e.ErrorCode == ErrorCode.FocusMotorStalled) ? AutoFocusStatus.afsStalled :
                        (e.ErrorCode == ErrorCode.UncalibratedFocusMotor) ? AutoFocusStatus.afsCanceledUncalibratedFM :
                        (e.ErrorCode == ErrorCode.FocusMotorHardLimitReached) ? AutoFocusStatus.afsCanceledOutOfRange :
                        (e.ErrorCode == ErrorCode.BlurryCertificate) ? AutoFocusStatus.afsBlurryCertificate :
                        (e.ErrorCode == ErrorCode.ImageAcquisitionFailed) ? AutoFocusStatus.afsImageAcquisitionFailed :
                        AutoFocusStatus.afsCanceled);
                EventHelper.Raise(ref FocusMotorEvent, this, new FocusMotorEventArgs(type, status));
            }
        }

        #region ILiveImageControls Members

        /// <summary>
        /// Null when the controls report no magnification; otherwise the MagType value is converted
        /// to this interface's Magnification.
        /// </summary>
        public Magnification? Magnification
        {
            get 
            { 
                if(_liveMicControls.Magnification.HasValue)
                    return _liveMicControls.Magnification.Value.Convert();
                return null;
                
            }
        }

        public void SetMagnification(Magnification mag)
        {
            AutomationUstats.RecordAPICall(mag);
            // The argument is converted back to the controls' MagType before the command runs.
            _liveMicControls.SetMagnification.ExecuteNow(mag.Convert());
        }

        public bool CanSetMagnification
        {
            get { 
                AutomationUstats.RecordAPICallOnce();
                return _liveMicControls.SetMagnification.CanExecute; 
            }
        }

        public bool? IsAutoCenterOn
        {
            get { return _liveMicControls.IsAutoCenterOn; }
        }

        public void SetIsAutoCenterOn(bool on)
        {
            AutomationUstats.RecordAPICall(on);
            _liveMicControls.SetIsAutoCenterOn.ExecuteNow(on);
        }

        public bool CanSetIsAutoCenterOn
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _liveMicControls.SetIsAutoCenterOn.CanExecute;
            }
        }


        public void MoveFocusMotor(int steps)
        {
            AutomationUstats.RecordAPICallOnce();
            _liveMicControls.MoveFocusMotor.ExecuteNow(steps);
        }

        public bool CanMoveFocusMotor
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();
               return _liveMicControls.MoveFocusMotor.CanExecute; 
            }
        }

        public void RunAutoFocus()
        {
            AutomationUstats.RecordAPICall();
            _liveMicControls.RunAutoFocus.ExecuteNow();
        }

        public bool CanRunAutoFocus
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _liveMicControls.RunAutoFocus.CanExecute;
            }
        }

        public void ChamferFocus()
        {
            AutomationUstats.RecordAPICall();
            _liveMicControls.ChamferFocus.ExecuteNow();
        }

        public bool CanChamferFocus
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _liveMicControls.ChamferFocus.CanExecute;
            }
        }

        /// <summary>
        /// Clamps the region so any underlying value above High is reported as High; lower values
        /// pass through unchanged.
        /// </summary>
        public FocusRegion CurrentFocusRegion
        {
            get
            {
                return (FocusRegion)Math.Min((int)_focusMetrics.CurrentFocusRegion, (int)FocusRegion.High);
            }
        }

        public double CurrentFocusQuality
        {
            get { return _focusMetrics.CurrentFocusQuality; }
        }

        public double CurrentFocusQualityMax
        {
            get { return _focusMetrics.CurrentFocusQualityMax; }
        }

        public void PanViewport(int deltaPixX, int deltaPixY)
        {
            AutomationUstats.RecordAPICall();
            // Pans through PanViewCenter, whose CanExecuteChanged is subscribed in the
            // constructor; it is called with Execute rather than ExecuteNow.
            _liveMicControls.PanViewCenter.Execute(deltaPixX,deltaPixY);
        }



        /// <summary>
        /// Raised only from selectedMic_AutoFocusEvent, and only while a microscope is selected.
        /// </summary>
        public event EventHandler<FocusMotorEventArgs> FocusMotorEvent;
        
        public bool CanPanViewport
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _liveMicControls.PanViewCenter.CanExecute;
            }
        }

        /// <summary>
        /// Zooming is carried out by setting the view center to the given pixel coordinates.
        /// </summary>
        public void ZoomIn(int pixX, int pixY)
        {
            AutomationUstats.RecordAPICall();
            _liveMicControls.SetViewCenter.Execute(pixX,pixY);
        }

        public bool CanZoomIn
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _liveMicControls.SetViewCenter.CanExecute;
            }
        }



        /// <summary>
        /// Both this property and Viewport throw NotSupportedException on every read.
        /// </summary>
        public Size PannableImageSize
        {
            get { throw new NotSupportedException(); }
        }

        public Rectangle Viewport
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }

}
