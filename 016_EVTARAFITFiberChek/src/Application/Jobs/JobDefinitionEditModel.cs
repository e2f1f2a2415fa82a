using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Linq;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.Jobs {
    /// <summary>
    /// Defines an edit model for a job definition.
    /// </summary>
    public class JobDefinitionEditModel : IJobDefinitionEditModel, INotifyPropertyChanged {
        #region Public Constants
        /// <summary>
        /// Gets the length limit for job name.
        /// </summary>
        public const int NameMaxLength = 100;
        #endregion

        #region Public Enumerations
        /// <summary>
        /// Defines application error codes.
        /// </summary>
        public enum ErrorCode {
            /// <summary>
            /// Indicates that the job name is missing.
            /// </summary>
            NameMissing,
            /// <summary>
            /// Indicates that the job name already exists.
            /// </summary>
            NameAlreadyExists,
            /// <summary>
            /// Indicates that job name is too long
            /// </summary>
            NameTooLong,
            /// <summary>
            /// Indicates that the fiber map does not contain any cell with a port label.
            /// </summary>
            EmptyFiberMap, 
        }
        #endregion

        #region Private Fields
        private string _name;
        private string _initialName;
        private IJobDefinition _source;
        private Guid _uid;
        private int _version;
        private string[] _existingNames;
        private IDictionary<string, string> _jobInfo;
        /// <summary>
        /// True for a blank model or a duplicate, and false only when editing an existing job in
        /// place. It controls whether a clash with an existing name counts as an error.
        /// </summary>
        bool _isNew = true;
        #endregion

        #region Public Events
        /// <summary>
		/// Raised when a property on the model changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName) {

			// raise property changed event
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion


        #region Constructors
        /// <summary>
        /// Creates a new job definition edit model.
        /// </summary>
        public JobDefinitionEditModel()
            : this(new string[0])
        {
        }

        /// <summary>
        /// Creates a new job definition edit model with a list of existing jobs.
        /// </summary>
        /// <param name="existingNames">The names of the existing jobs.</param>
        public JobDefinitionEditModel(string[] existingNames) {
            this.FiberMapDefinition = new FiberMapDefinitionEditModel();
            _existingNames = existingNames;
            _uid = Guid.NewGuid();
            _version = 0;
            _jobInfo = new Dictionary<string, string>();
        }

        /// <summary>
        /// Creates a new job definiton edit model with values from an existing job.
        /// </summary>
        /// <param name="source">The source job definition to copy from.</param>
        public JobDefinitionEditModel(IJobDefinition source)
            : this(source, new string[0], false) {
        }

        /// <summary>
        /// Creates a new job definition edit model with values from an existing job and the names of all existing jobs.
        /// </summary>
        /// <param name="source">The source job definition to copy from.</param>
		/// <param name="existingNames">The names of the existing jobs.</param>
		/// <param name="duplicate">To check if this is a new duplicated job or not.</param>
        public JobDefinitionEditModel(IJobDefinition source, string[] existingNames, bool duplicate) {
            if (source == null)
                throw new ArgumentNullException("source");

            _source = source;
            _existingNames = existingNames;

            if (duplicate) {
                _uid = Guid.NewGuid();
                _version = 0;
                // A duplicate gets a fresh UID and version 0, so it is saved as a separate job,
                // and its name is derived from the source's.
                _name = MiscUtils.FormatAux(LocalizationExtensions.Localize("Copy of {N}"), new object[] { source.Name });
            }
            else {
                _uid = source.Metadata.UID;
                _version = source.Metadata.Version;
                _name = source.Name;
                _isNew = false;
            }

            // The name as loaded; GetErrors compares against it so that keeping an existing job's
            // own name is not reported as a clash.
            _initialName = _name;
            this.FiberMapDefinition = new FiberMapDefinitionEditModel(source.FiberMapDefinition);
            // A copy of the source's fields, so edits here leave the read-only source unchanged.
            _jobInfo = new Dictionary<string, string>(source.JobInfo);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the edit model for the job's fiber map definition.
        /// </summary>
        public IFiberMapDefinitionEditModel FiberMapDefinition {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the job name.
        /// </summary>
        public string Name {
            get {
                return _name;
            }
            set {
                if (_name != value) {
                    _name = value;
					NotifyPropertyChanged("Name");
                }
            }
        }

        public IDictionary<string, string> JobInfo {
            get {
                return _jobInfo;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// True when every cell's test name is null or whitespace, and also for a 0x0 grid.
        /// </summary>
        private bool HasEmptyFiberMap() {
            IFiberMapDefinitionCellEditModel[,] cells = this.FiberMapDefinition.Cells;
            int x, y;
            for (y = cells.GetLowerBound(1); y <= cells.GetUpperBound(1); y++)
                for (x = cells.GetLowerBound(0); x <= cells.GetUpperBound(0); x++) {
                    if (!MiscUtils.IsNullOrWhiteSpace(cells[x, y].TestName)) {
                        return false;
                    }
                }
            return true;
        }
        #endregion
        
        #region Public Methods
        /// <summary>
        /// Creates a job definition from the edit model.
        /// </summary>
        /// <returns>A read-only instance of the job definition.</returns>
        public IJobDefinition ToDefinition() {
            return new JobDefinition(_name, FiberMapDefinition.ToDefinition(), _uid, _version, _jobInfo);
        }

        /// <summary>
        /// Gets the errors (if any) that are present with the current values inside of the edit model.
        /// </summary>
        public ErrorCode[] GetErrors() {
            // Reports at most one error. Name errors take precedence, and the fiber map is checked
            // only when the name is valid.
            List<ErrorCode> errors = new List<ErrorCode>();

            if (MiscUtils.IsNullOrWhiteSpace(this.Name)) {
                errors.Add(ErrorCode.NameMissing);
            }
            else if(Name.Length>NameMaxLength) {
                errors.Add(ErrorCode.NameTooLong);
            }
            else {
                // existing name on a new, duplicated or renamed job
                if (_existingNames.Contains(this.Name) && (_isNew || _name != _initialName))
                    errors.Add(ErrorCode.NameAlreadyExists);
                else if (HasEmptyFiberMap())
                    errors.Add(ErrorCode.EmptyFiberMap);
            }
            return errors.ToArray();
        }
        #endregion
    }
}
