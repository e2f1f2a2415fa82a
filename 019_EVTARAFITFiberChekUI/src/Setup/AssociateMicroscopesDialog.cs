/*
 * Shows a modal window for editing profile-to-microscope associations. Show binds the caller's
 * association list as the DataContext, parents the window to the app's active window when one is
 * available, records a page view, then blocks in ShowDialog. It returns true only after the OK
 * handler has set DialogResult. Once the window has loaded, it switches to manual sizing and lifts
 * its size limits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.UI.Analytics;
namespace EVTARA.FIT.FiberChek.UI.Setup
{
	public partial class AssociateMicroscopesDialog : CustomWindow, IProfileToMicAssociationEditorView
	{
		/// <summary>
		/// Fixed, read-only list of microscope display names; one entry contains a CR/LF pair, so
		/// it renders on two lines.
		/// </summary>
		public static readonly ReadOnlyCollection<string> MicroscopeShortNames = new ReadOnlyCollection<string>(new List<string>()
        {
											"FBP-P5000",
											"FBP-P5000i/\r\nFiberChek",
											"FVD-2400",
											"FVD-2400-L",
											"FVD-2200",
											"FVD-2080",
											"FVDi-2400",
											"FVDi-2400-L",
											"FVDi-2200",
											"FVDi-2080"
        });
        public AssociateMicroscopesDialog()
        {
            InitializeComponent();
        }

        #region IProfileToMicAssociationEditorView Members

        bool IProfileToMicAssociationEditorView.Show(global::System.Collections.Generic.IList<Application.Setup.ScopeAssociation> associations)
        {
            this.DataContext = associations;
            App app = System.Windows.Application.Current as App;
            if (app != null) //shouldn't, but let's double-check
            {
                this.Owner = app.ActiveWindow;
            }

			ActivityMonitor.Instance.TrackPageView(PageNames.AssociateMicsDialog);
            // ShowDialog returns a nullable bool; closing the window any way other than OK yields
            // false or null, which both map to false here.
            return ShowDialog() == true;
        } 

        #endregion

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so it runs after the first layout pass has sized the
            // window to its content. Sizing is then frozen, and removing the max limits lets the
            // user resize the window freely.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SizeToContent = SizeToContent.Manual;

                MaxWidth = MaxHeight = int.MaxValue;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
