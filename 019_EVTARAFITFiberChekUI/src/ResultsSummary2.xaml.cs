/*
 * Shows an endface document's results: the pass/fail area blinks with an injected flash timer, and
 * zone list items get automation ids after each DataContext change. Model is a typed wrapper over
 * DataContext, and ViewDetailsCommand wraps the details button's command.
 */
using System;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for ResultsSummary2.xaml
    /// </summary>
    public partial class ResultsSummary2 : UserControl
    {
        public ResultsSummary2(IFlashTimer flashTimer)
        {
            InitializeComponent();

            // The injected timer keeps a reference to this control through the handler, which is
            // never removed here.
            flashTimer.Flash += flashTimer_Flash;

            DataContextChanged += this_DataContextChanged;
        }

        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Background priority lets the list box generate its items for the new data before
            // they are numbered Zone0, Zone1 and so on in visual order.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var index = 0;
                    foreach (var li in _zonesListBox.VisualChildren().OfType<ListBoxItem>())
                    {
                        AutomationProperties.SetAutomationId(li, "Zone" + index++);
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void flashTimer_Flash(bool on)
        {
            passFailContainer.Opacity = on ? 1 : 0;
        }

        public IEndfaceDocumentModel Model
        {
            // The cast throws if DataContext holds a non-null object of another type.
            get { return (IEndfaceDocumentModel)DataContext; }
            set { DataContext = value; }
        }

        public ICATCommand ViewDetailsCommand
        {
            // Returns null when the button's command is not an ICATCommand.
            get { return _detailsBtn.Command as ICATCommand; }
            set { _detailsBtn.Command = value as System.Windows.Input.ICommand; }
        }
    }
}
