/*
 * Forwards live image controls (magnification, auto-center, focus motor, auto-focus, panning and
 * zoom) to a remote ILiveImageControls. The constructor subscribes to the remote FocusMotorEvent
 * and PropertyChangedRemote events and re-raises both locally with this wrapper as sender. Dispose
 * removes those two subscriptions. Actions and Can* checks report to AutomationUtils.APICall or
 * APICallOnce before forwarding, while plain state getters go straight to the remote.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    class LiveImageControlsWrapper : Wrapper<ILiveImageControls>, ILiveImageControls
    {
        public LiveImageControlsWrapper(ILiveImageControls remote)
            : base(remote)
        {
            // Dispose removes exactly these two handlers, using the same methods.
            _remote.FocusMotorEvent += new EventHandler<FocusMotorEventArgs>(remote_FocusMotorEvent);
            ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote += new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
        }

        public override void Dispose()
        {
            // After a successful pass _remote is null, so a repeated Dispose only calls
            // base.Dispose; a RemotingException leaves _remote set.
            if (_remote != null)
            {
                try
                {
                    _remote.FocusMotorEvent -= new EventHandler<FocusMotorEventArgs>(remote_FocusMotorEvent);
                    ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote -= new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
                    _remote = null;
                }
                catch (System.Runtime.Remoting.RemotingException) { }
            }
            base.Dispose();
        }

        /// <summary>
        /// Re-raises the remote property name as a local PropertyChanged event from this wrapper.
        /// </summary>
        public void remote_PropertyChanged(object sender, RemotePropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        /// <summary>
        /// Passes the remote event args through unchanged but substitutes this wrapper as the
        /// sender.
        /// </summary>
        public void remote_FocusMotorEvent(object sender, FocusMotorEventArgs e)
        {
            if (FocusMotorEvent != null)
                FocusMotorEvent(this, e);
        }

        public Magnification? Magnification
        {
            get { return _remote.Magnification; }
        }

        /// <summary>
        /// Reports the requested magnification, then forwards it; CanSetMagnification lets callers
        /// check beforehand whether the remote will accept a change.
        /// </summary>
        public void SetMagnification(Magnification mag)
        {
            AutomationUtils.APICall(mag);
            _remote.SetMagnification(mag);
        }

        public bool CanSetMagnification
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetMagnification;
            }
        }

        public Boolean? IsAutoCenterOn
        {
            get { return _remote.IsAutoCenterOn; }
        }

        public void SetIsAutoCenterOn(Boolean on)
        {
            AutomationUtils.APICall(on);
            _remote.SetIsAutoCenterOn(on);
        }

        public bool CanSetIsAutoCenterOn
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetIsAutoCenterOn;
            }
        }

        /// <summary>
        /// Uses APICallOnce and does not report the step count; steps are forwarded as given, sign
        /// included.
        /// </summary>
        public void MoveFocusMotor(int steps)
        {
            AutomationUtils.APICallOnce();
            _remote.MoveFocusMotor(steps);
        }

        public bool CanMoveFocusMotor
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanMoveFocusMotor;
            }
        }

        /// <summary>
        /// RunAutoFocus and ChamferFocus both report an APICall with no arguments before
        /// forwarding.
        /// </summary>
        public void RunAutoFocus()
        {
            AutomationUtils.APICall();
            _remote.RunAutoFocus();
        }

        public void ChamferFocus()
        {
            AutomationUtils.APICall();
            _remote.ChamferFocus();
        }

        public bool CanChamferFocus
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanChamferFocus;
            }
        }

        public bool CanRunAutoFocus
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanRunAutoFocus;
            }
        }

        public FocusRegion CurrentFocusRegion
        {
            get { return _remote.CurrentFocusRegion; }
        }

        /// <summary>
        /// The focus region and both focus-quality values are read live from the remote on every
        /// access; nothing is cached here.
        /// </summary>
        public double CurrentFocusQuality
        {
            get { return _remote.CurrentFocusQuality; }
        }

        public double CurrentFocusQualityMax
        {
            get { return _remote.CurrentFocusQualityMax; }
        }


        /// <summary>
        /// Raised from remote_FocusMotorEvent for local subscribers.
        /// </summary>
        public event EventHandler<FocusMotorEventArgs> FocusMotorEvent;


        /// <summary>
        /// Reports the call without the deltas, then forwards both pixel offsets unchanged.
        /// </summary>
        public void PanViewport(int deltaPixX, int deltaPixY)
        {
            AutomationUtils.APICall();
            _remote.PanViewport(deltaPixX, deltaPixY);
        }

        public bool CanPanViewport
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanPanViewport;
            }
        }


        /// <summary>
        /// As with PanViewport, the zoom point is forwarded but not reported.
        /// </summary>
        public void ZoomIn(int pixX, int pixY)
        {
            AutomationUtils.APICall();
            _remote.ZoomIn(pixX, pixY);
        }

        public bool CanZoomIn
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanZoomIn;
            }
        }

        /// <summary>
        /// PannableImageSize and Viewport come straight from the remote as System.Drawing value
        /// types.
        /// </summary>
        public Size PannableImageSize
        {
            get { return _remote.PannableImageSize; }
        }

        public Rectangle Viewport
        {
            get { return _remote.Viewport; }
        }

        /// <summary>
        /// Raised from remote_PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
