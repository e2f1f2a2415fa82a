using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Jobs {
    /// <summary>
    /// FiberMapDefinitionCellEditModel defines an edit model for a fiber map cell.
    /// </summary>
    public class FiberMapDefinitionCellEditModel : IFiberMapDefinitionCellEditModel, INotifyPropertyChanged {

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


        #region Private Fields
        /// <summary>
        /// The column and row are set only by the coordinate constructor and are never read in this
        /// class.
        /// </summary>
        private string _testName;
        private int _column;
        private int _row;
        #endregion


        #region Constructors
        /// <summary>
        /// Creates a new fiber map definition cell.
        /// </summary>
        public FiberMapDefinitionCellEditModel() {
        }

        /// <summary>
        /// Creates a new fiber map defintion cell.
        /// </summary>
        /// <param name="testName">The name of the test associated with the cell.</param>
        public FiberMapDefinitionCellEditModel(string testName) {
            _testName = testName;
        }

        /// <summary>
        /// Creates a new fiber map definition cell.
        /// </summary>
        /// <param name="column">The column of the cell.</param>
        /// <param name="row">The row of the cell.</param>
        public FiberMapDefinitionCellEditModel(int column, int row) {
            _column = column;
            _row = row;
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets or sets the name of the test.
        /// </summary>
		public string TestName {
            get {
                return _testName;
            }
            set {
                // Setting the same name again raises no event, so copying an unchanged cell stays
                // silent.
                if (_testName != value) {
                    _testName = value;
                    NotifyPropertyChanged("TestName");
                }
            }
		}
        #endregion


        #region Public Methods
        /// <summary>
        /// Copies the values from an existing fiber map definition cell.
        /// </summary>
        /// <param name="source">The source cell to copy from.</param>
        public void CopyFrom(IFiberMapDefinitionCell source) {
            // Copying onto itself is a no-op, and that check runs before the null check.
            if (ReferenceEquals(source, this))
                return;

            if (source == null)
                throw new ArgumentNullException("source");

            // Goes through the property so that bound views receive a TestName notification.
            this.TestName = source.TestName;
        }
        #endregion
    }
}
