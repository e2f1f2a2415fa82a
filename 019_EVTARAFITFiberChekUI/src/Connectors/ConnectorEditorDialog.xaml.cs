using System;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application.Connectors;
using System.Windows.Threading;

namespace EVTARA.FIT.FiberChek.UI.Connectors
{
    /// <summary>
    /// Interaction logic for ConnectorEditorDialog.xaml
    /// </summary>
    public partial class ConnectorEditorDialog : CustomWindow, IConnectorDefinitionEditorView
    {
        IConnectorDefinitionEditModel _model;
        bool _commitChanges = false;

        public ConnectorEditorDialog()
        {
            InitializeComponent();
        }

        #region Public Properties

        public IConnectorDefinitionEditModel Model
        {
            get { return _model; }
            set
            {
                // Reassigning the same model does nothing, so the handler is never added twice.
                if (_model != value)
                {
                    // The old model's handler is removed first so a discarded model cannot push
                    // its cells into this diagram.
                    if (_model != null)
                    {
                        _model.PropertyChanged -= model_PropertyChanged;
                    }

                    _model = value;

                    DataContext = value;

                    if (_model != null)
                    {
                        _model.PropertyChanged += model_PropertyChanged;
                        _diagram.SetCellData(_model.Cells);
                    }
                    else
                    {
                        _diagram.SetCellData(null);
                    }
                }
            }
        }

        void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replacement of the whole Cells array refreshes the diagram; edits inside
            // existing cells are shown through their own bindings.
            if (e.PropertyName == "Cells")
            {
                _diagram.SetCellData(_model.Cells);
            }
        }
        #endregion Public Properties

        void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Do a final validation, because it turns out that if only name and diagram are in error,
            // OkButton.IsEnabled will not evaluate to false.

            // Start by setting ShouldValidateHasName to true if it's not already.  This will make
            // _binding start giving us error feedback.
            if (_model != null)
                if (!_model.ShouldValidateHasName)
                {
                    _model.ShouldValidateHasName = true;
                    // UpdateSource pushes the text back through the binding so the name error is
                    // raised now, before FindElementInError checks it.
                    _nameTxtBx.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            // Now, check for validation errors.
            UIElement elementInError = FindElementInError();
            if (elementInError != null)
            {
                // Focus needs to happen after errors are flagged, because grid errors may take a while.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    elementInError.Focus();
                }), DispatcherPriority.Background);
                return;
            }
            // Set just before Close so that Show returns true only when OK passed validation;
            // Cancel and the window close button leave it false.
            _commitChanges = true;
            Close();
        }

        /// <summary>
        /// The name box is checked before the diagram, so the name gets focus when both are in
        /// error.
        /// </summary>
        UIElement FindElementInError()
        {
            if (Validation.GetHasError(_nameTxtBx))
            {
                return _nameTxtBx;
            }
            if (Validation.GetHasError(_diagram))
            {
                return _diagram;
            }
            return null;
        }

        void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Blocks until the dialog closes. The result says whether the edits should be committed.
        /// </summary>
        public bool Show(IConnectorDefinitionEditModel model)
        {
            Model = model;
            this.Owner = System.Windows.Application.Current.MainWindow;
            ShowDialog();

            return _commitChanges;
        }
    }
}
