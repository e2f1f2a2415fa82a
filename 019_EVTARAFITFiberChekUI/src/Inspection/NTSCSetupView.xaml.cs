using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application.Inspection;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    // This user control corresponds to the NTSCSetup model.
    /// <remarks>
    /// Interaction logic for NTSCSetupView.xaml
    /// </remarks>
    public partial class NTSCSetupView : UserControl
    {
        // the NTSCSetup model of this XAML
        private NTSCSetup _model;

        #region Contructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NTSCSetupView" /> class.
        /// </summary>
        public NTSCSetupView()
        {
            InitializeComponent();
            // Any DataContext set from outside is adopted as the model; a value that is not an
            // NTSCSetup leaves the model null.
            DataContextChanged += (o, e) => { Model = e.NewValue as NTSCSetup; };
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public NTSCSetup Model
        {
            get { return _model; }
            set
            {
                // The equality check stops the loop where setting DataContext raises
                // DataContextChanged, which sets Model again.
                if (_model != value)
                {
                    _model = value;
                    DataContext = value;
                }
            }
        }
        #endregion
    }
}
