/*
 * Lets a local caller drive a remote test workflow and receive its events as if the workflow were
 * local. The constructor subscribes to eight remote events and Dispose removes the same eight.
 * Each handler re-raises its event with this wrapper as sender and passes the args through;
 * PropertyChanged is rebuilt from the remote property name. The only local state is the cached
 * InspectionResultWrapper: LastInspectionResult creates it on demand, and the start, completion
 * and error handlers drop it so that the next read wraps the remote's current result.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using System.Runtime.Remoting;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// A client-side wrapper for a remote ITestWorkflow.
    /// </summary>
    internal class TestWorkflowWrapper : Wrapper<ITestWorkflow>, ITestWorkflow
    {
        /// <summary>
        /// Wrapper for the remote's last inspection result, created lazily by LastInspectionResult;
        /// null means none has been built since the last reset.
        /// </summary>
        private InspectionResultWrapper _lastResultWrapper = null;

        /// <summary>
        /// Every subscription here is matched by a removal in Dispose, so an event added to this
        /// list needs a removal there too.
        /// </summary>
        public TestWorkflowWrapper(ITestWorkflow remote) : base(remote)
        {
            _remote.ImageCaptured += new EventHandler(remote_ImageCaptured);
            _remote.InspectionCompleted += new EventHandler(remote_InspectionCompleted);
            _remote.InspectionError += new EventHandler<ErrorEventArgs>(remote_InspectionError);
            _remote.InspectionImageCaptureCompleted += new EventHandler(remote_InspectionImageCaptureCompleted);
            _remote.InspectionStarted += new EventHandler(remote_InspectionStarted);
            ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote += new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
            _remote.ReportCompleted += new EventHandler<ReportCompletedEventArgs>(remote_ReportCompleted);
            _remote.ReportStarted += new EventHandler(remote_ReportStarted);
        }

        /// <summary>
        /// Skipped when _remote is already null. All removals and the result disposal share one
        /// try, so a RemotingException stops the remaining steps, but base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            if (_remote != null)
            {
                try
                {
                    // Removing a newly created delegate works because C# delegate equality
                    // compares target and method, not the delegate instance.
                    _remote.ImageCaptured -= new EventHandler(remote_ImageCaptured);
                    _remote.InspectionCompleted -= new EventHandler(remote_InspectionCompleted);
                    _remote.InspectionError -= new EventHandler<ErrorEventArgs>(remote_InspectionError);
                    _remote.InspectionImageCaptureCompleted -= new EventHandler(remote_InspectionImageCaptureCompleted);
                    _remote.InspectionStarted -= new EventHandler(remote_InspectionStarted);
                    ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote -= new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
                    _remote.ReportCompleted -= new EventHandler<ReportCompletedEventArgs>(remote_ReportCompleted);
                    _remote.ReportStarted -= new EventHandler(remote_ReportStarted);

                    // dispose the inspection result (it should have already been disposed by the remote core;
                    // this is just for cleanliness):
                    if (_lastResultWrapper != null)
                        _lastResultWrapper.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // ignore errors if disposing a remote that has already been disposed or is 
                    // currently disposing. No big deal.
                }
            }
            base.Dispose();
        }

        /// <summary>
        /// Re-raised with this wrapper as sender so local handlers never see the remote proxy; the
        /// args object is passed through unchanged.
        /// </summary>
        public void remote_ReportStarted(object sender, EventArgs e)
        {
            if (ReportStarted != null)
                ReportStarted(this, e);
        }

        public void remote_ReportCompleted(object sender, ReportCompletedEventArgs e)
        {
            if (ReportCompleted != null)
                ReportCompleted(this, e);
        }

        /// <summary>
        /// Rebuilds a standard PropertyChangedEventArgs from the remote property name.
        /// </summary>
        public void remote_PropertyChanged(object sender, RemotePropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        /// <summary>
        /// Disposes and clears the previous result wrapper before notifying, so no handler can
        /// receive the disposed wrapper. A read during the event wraps whatever the remote reports
        /// at that time.
        /// </summary>
        public void remote_InspectionStarted(object sender, EventArgs e)
        {
            if (_lastResultWrapper != null)
                _lastResultWrapper.Dispose();
            _lastResultWrapper = null;
            if (InspectionStarted != null)
                InspectionStarted(this, e);
        }

        public void remote_InspectionImageCaptureCompleted(object sender, EventArgs e)
        {
            if (InspectionImageCaptureCompleted != null)
                InspectionImageCaptureCompleted(this, e);
        }

        public void remote_InspectionError(object sender, ErrorEventArgs e)
        {
            // Clears the cached reference before notifying, so a handler that reads
            // LastInspectionResult gets a wrapper built from the remote's current result.
            _lastResultWrapper = null;
            if (InspectionError != null)
                InspectionError(this, e);
        }

        public void remote_InspectionCompleted(object sender, EventArgs e)
        {
            // Same reset as for errors, done here ahead of InspectionCompleted.
            _lastResultWrapper = null;
            if (InspectionCompleted != null)
                InspectionCompleted(this, e);
        }

        public void remote_ImageCaptured(object sender, EventArgs e)
        {
            if (ImageCaptured != null)
                ImageCaptured(this, e);
        }

        #region ITestWorkflow Members

        public bool IsActive
        {
            get
            {
                // State reads go through APICallOnce; commands use APICall.
                AutomationUtils.APICallOnce();
                return _remote.IsActive;
            }
        }

        public TestWorkflowState State
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.State;
            }
        }

        public void TestFiber()
        {
            AutomationUtils.APICall();
            _remote.TestFiber();
        }

        public void FreezeImage()
        {
            AutomationUtils.APICall();
            _remote.FreezeImage();
        }

        public void SaveImage(string filePath)
        {
            AutomationUtils.APICall();
            _remote.SaveImage(filePath);
        }

        public void SaveReport(string filePath, string comments)
        {
            AutomationUtils.APICall();
            _remote.SaveReport(filePath, comments);
        }

        public void GoLive()
        {
            AutomationUtils.APICall();
            _remote.GoLive();
        }

        public bool WaitForTestReady(int timeoutMS)
        {
            // The timeout is passed to APICall and then to the remote, whose boolean is returned
            // as is.
            AutomationUtils.APICall(timeoutMS);
            return _remote.WaitForTestReady(timeoutMS);
        }

        public bool CanTestFiber
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanTestFiber;
            }
        }

        public bool CanFreezeImage
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanFreezeImage;
            }
        }

        public bool CanSaveImage
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSaveImage;
            }
        }

        public bool CanSaveReport
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSaveReport;
            }
        }

        public bool CanGoLive
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanGoLive;
            }
        }

        public IInspectionResult LastInspectionResult
        {
            get 
            {
                AutomationUtils.APICallOnce();
                // When no wrapper is cached, the remote property is read twice: once to test for
                // null and once to build the wrapper. Returns null while the remote has no result.
                // Otherwise the same wrapper is returned on each read until one of the inspection
                // handlers resets it.
                if (_lastResultWrapper == null && _remote.LastInspectionResult != null)
                {
                    _lastResultWrapper = new InspectionResultWrapper(_remote.LastInspectionResult);
                }
                return _lastResultWrapper;
            }
        }

        /// <summary>
        /// Each is raised only by the matching remote_ handler above.
        /// </summary>
        public event EventHandler InspectionStarted;
        public event EventHandler InspectionImageCaptureCompleted;
        public event EventHandler InspectionCompleted;
        public event EventHandler<ErrorEventArgs> InspectionError;
        public event EventHandler ReportStarted;
        public event EventHandler<ReportCompletedEventArgs> ReportCompleted;
        public event EventHandler ImageCaptured;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

}
