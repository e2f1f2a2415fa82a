/*
 * Base user control for firmware-update views that keeps its Model and DataContext in step, so
 * setting either one updates the other, and lets subclasses react to a new model through
 * OnModelSet.
 */
namespace EVTARA.FIT.FiberChek.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.DotNetCommons.WPFUtils;
    using EVTARA.FIT.FiberChek.Application.Setup;

    /// <summary>
    /// Interaction logic for CommonFirmwareUpdateView.xaml
    /// </summary>
    public partial class CommonFirmwareUpdateView : UserControl
    {
        protected CommonFirmwareUpdateModel _model;

		public CommonFirmwareUpdateView()
		{
			InitializeComponent();

			// A DataContext that is not a CommonFirmwareUpdateModel turns into a null Model
			// through the cast.
			DataContextChanged += (o,e) => this.Model = e.NewValue as CommonFirmwareUpdateModel;
		}


		public CommonFirmwareUpdateModel Model
		{
            get { return _model; }
            set
            {
                // This check ends the loop: writing DataContext raises DataContextChanged, which
                // calls back into this setter with the same value and stops here.
                if (_model != value)
                {
                    _model = value;
                    DataContext = value;
                    OnModelSet();
                }
            }
		}

        protected virtual void OnModelSet()
        {
        }
    }
}
