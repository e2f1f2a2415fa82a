/*
 * User control that shows a CombinedInspectionResult through its DataContext and blinks its
 * pass/fail area in step with a shared flash timer. Each time the context changes, it tags the
 * zone list items with automation ids. It also exposes the details button's command as
 * ViewDetailsCommand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Inspection;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for ResultsSummary.xaml
    /// </summary>
    public partial class ResultsSummary : UserControl
    {
        public ResultsSummary(IFlashTimer flashTimer)
        {
            InitializeComponent();
            flashTimer.Flash += flashTimer_Flash;
            DataContextChanged += this_DataContextChanged;
        }

        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Queued at Background priority so the list box has generated its item containers
            // before they are walked. Items get the ids Zone0, Zone1 and so on, in visual order.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //this can happen more than once apparently.  So rather than assume a certain # of zones, just run through them
                //and set the zone # at this time
                int i = 0;
                foreach (var item in _zonesListBox.VisualChildren().OfType<ListBoxItem>())
                {
                    AutomationProperties.SetAutomationId(item, "Zone" + i);
                    ++i;
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void flashTimer_Flash(bool on)
        {
            // Opacity switches between fully shown and hidden instead of collapsing the element,
            // so the layout does not shift while it blinks.
            passFailContainer.Opacity = (on ? 1 : 0);
        }

        public CombinedInspectionResult Model
        {
            // The cast throws if DataContext holds a non-null object of another type.
            get { return (CombinedInspectionResult)this.DataContext; }
            set { this.DataContext = value; }
        }

        public ICATCommand ViewDetailsCommand
        {
            // Returns null when the button's command does not implement ICATCommand. The setter
            // likewise clears the button's command when the value is not an ICommand.
            get { return _detailsBtn.Command as ICATCommand; }
            set { _detailsBtn.Command = value as ICommand; }

        }
    }
}
