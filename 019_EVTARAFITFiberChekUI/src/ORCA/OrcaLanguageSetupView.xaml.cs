/*
 * Shows a language-change progress dialog, driven by status strings that the OrcaLanguageSetup
 * model in the DataContext raises through UpdateStatus; a start opens a new dialog and a finish
 * tells it whether an error occurred.
 */
namespace EVTARA.FIT.FiberChek.UI.ORCA
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Animation;

  using EVTARA.FIT.DotNetCommons.WPFUtils;
  using EVTARA.FIT.FiberChek.Application.ORCA;

  /// <summary>
  /// Interaction logic for OrcaLanguageSetupView.xaml
  /// </summary>
  public partial class OrcaLanguageSetupView : UserControl
  {
    OrcaLanguageSetup _model;
    ChangeLanguageStatusDialog _statusDialog;

    public OrcaLanguageSetupView()
    {
      InitializeComponent();
      DataContextChanged += this_DataContextChanged;
    }

    private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Detaches from the previous model first, so a replaced model no longer drives this view's
      // dialog.
      if (_model != null)
      {
        _model.UpdateStatus -= model_UpdateStatus;
      }

      // A DataContext of any other type leaves _model null with no handler attached.
      _model = e.NewValue as OrcaLanguageSetup;

      if (_model != null)
      {
        _model.UpdateStatus += model_UpdateStatus;
      }
    }

    private void model_UpdateStatus(string status)
    {
      // Any status string not listed below is ignored.
      switch (status)
      {
        case "Status_Started":
          // A second start closes a dialog that is still open, so at most one is shown.
          if (_statusDialog != null) { _statusDialog.Close(); }

          _statusDialog = new ChangeLanguageStatusDialog() { Owner = this.GetParentWindow() };
          // Clearing the field on close makes later finish statuses do nothing.
          _statusDialog.Closed += (o, e) => _statusDialog = null;
          _statusDialog.Show();
          break;
        case "Status_Finished":
          if (_statusDialog != null)
          {
            _statusDialog.Finished(false);
          }
          break;
        case "Status_FinishedWithError":
          if (_statusDialog != null)
          {
            _statusDialog.Finished(true);
          }
          break;
      }
    }
  }
}
