/*
 * Forwards report settings between a local caller and a remote IReportOptions object. Getters read
 * the remote each time, except the auto-naming field IDs, which are fetched once and then served
 * from a field. Setters and SetAutoNamingPattern call AutomationUtils.APICall before writing to
 * the remote. Property-change notification is not offered: subscribing or unsubscribing to
 * PropertyChanged throws.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// A client-side wrapper for a remote IReportOptions object
    /// </summary>
    internal class ReportOptionsWrapper : Wrapper<IReportOptions>, IReportOptions
    {
        /// <summary>
        /// Null until the first read of AvailableAutoNamingFieldIDs; after that the stored array is
        /// returned without asking the remote again.
        /// </summary>
        private IImmutableArray<string> _availableAutoNamingFieldIDs = null;

        public ReportOptionsWrapper(IReportOptions remote) 
            : base(remote)
        {
        }

        #region IReportOptions Members

        public string ArchiveDirectory
        {
            get
            {
                return _remote.ArchiveDirectory;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.ArchiveDirectory = value;
            }
        }

        public ReportLayout Layout
        {
            get
            {
                return _remote.Layout;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.Layout = value;
            }
        }

        public ReportFileFormat FileFormat
        {
            get
            {
                return _remote.FileFormat;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.FileFormat = value;
            }
        }

        public ReportDisplay DisplayAfterArchive
        {
            get
            {
                return _remote.DisplayAfterArchive;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.DisplayAfterArchive = value;
            }
        }

        public ReportingMethod Method
        {
            get
            {
                return _remote.Method;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.Method = value;
            }
        }

        public bool SaveSupportFiles
        {
            get
            {
                return _remote.SaveSupportFiles;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.SaveSupportFiles = value;
            }
        }

        public bool EnableScratchView
        {
            get
            {
                return _remote.EnableScratchView;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.EnableScratchView = value;
            }
        }

        public IImmutableArray<string> AvailableAutoNamingFieldIDs
        {
            get 
            {
                // If the remote returns null, nothing is cached and the next read asks again.
                if (_availableAutoNamingFieldIDs == null)
                    _availableAutoNamingFieldIDs = _remote.AvailableAutoNamingFieldIDs;
                return _availableAutoNamingFieldIDs; 
            }
        }

        /// <summary>
        /// Reads the pattern from the remote on each call, with no AutomationUtils call.
        /// </summary>
        public string[] GetAutoNamingPattern()
        {
            return _remote.GetAutoNamingPattern();
        }

        public void SetAutoNamingPattern(string[] pattern)
        {
            // The pattern array is handed to the remote as given; APICall receives no arguments
            // here.
            AutomationUtils.APICall();
            _remote.SetAutoNamingPattern(pattern);
        }

        public FieldSeparator AutoNamingSeparator
        {
            get
            {
                return _remote.AutoNamingSeparator;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.AutoNamingSeparator = value;
            }
        }

        public string FileNameExample
        {
            // Read-only, and fetched from the remote on every access.
            get { return _remote.FileNameExample; }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Both accessors throw NotSupportedException, so code that tries to bind to this wrapper
        /// through INotifyPropertyChanged fails when it subscribes, rather than silently receiving
        /// no events.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                    throw new System.NotSupportedException("This member is not supported in a remote automation context.");
            }
            remove
            {
                throw new System.NotSupportedException("This member is not supported in a remote automation context.");
            }
        }

        #endregion
    }

}
