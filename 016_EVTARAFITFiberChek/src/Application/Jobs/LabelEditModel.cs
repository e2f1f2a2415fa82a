/*
 * Holds one editable text label for a fiber map row or column. It raises PropertyChanged whenever
 * the text actually changes, which lets a bound view follow edits. FiberMapDefinitionEditModel
 * creates these labels when the grid grows and reads their Text when exporting.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Jobs {
    public class LabelEditModel : ILabelEditModel, INotifyPropertyChanged {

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
        private string _text;
        #endregion


        #region Constructors	
        public LabelEditModel() {
        }

        public LabelEditModel(string text) {
            _text = text;
        }
        #endregion


        #region Public Properties
        public string Text {
            get {
                return _text;
            }
            set {
                // Setting the same value, including null over null, raises no event.
                if (_text != value) {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }
        #endregion
    }
}
