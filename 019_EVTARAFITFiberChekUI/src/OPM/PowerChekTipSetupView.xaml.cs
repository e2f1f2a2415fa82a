/*
 * An editor for the PowerChek tip list, shown in a data grid bound to a PowerChekTipSetup model.
 * The add, edit and delete buttons run the model's commands, and add and edit also start editing
 * the row's first column. dataGrid_BeginningEdit then focuses the text box in that cell and places
 * the caret under the mouse unless a button began the edit; _isProgrammaticBeginEdit carries that
 * choice between the two. Keystrokes in the name box are screened, binding validation errors are
 * copied into the model's ValidationErrors, and the model's ValidationFailed items appear as
 * warning message boxes. Three validation rules check tip names for surrounding spaces, allowed
 * characters and a 12-character limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Interaction logic for PowerChekTipSetupView.xaml
    /// </summary>
    public partial class PowerChekTipSetupView : UserControl
    {
        /// <summary>
        /// Set just before a button calls BeginEdit and cleared by dataGrid_BeginningEdit, which
        /// reads it to tell button-started edits from user-started ones.
        /// </summary>
        bool _isProgrammaticBeginEdit;

        public PowerChekTipSetupView()
        {
            InitializeComponent();
            // The ValidationFailed subscription follows the DataContext, moving from the old model
            // to the new one.
            this.DataContextChanged += this_DataContextChanged;
        }

        public PowerChekTipSetup Model
        {
            get
            {
                return (PowerChekTipSetup)this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        private void this_DataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old context first stops a replaced model from still raising message
            // boxes here; a null or non-IValidateInputs value on either side is skipped.
            IValidateInputs oldValidate = e.OldValue as IValidateInputs;
            if (oldValidate != null)
            {
                oldValidate.ValidationFailed -= model_ValidationFailed;
            }
            IValidateInputs newValidate = e.NewValue as IValidateInputs;
            if (newValidate != null)
            {
                newValidate.ValidationFailed += model_ValidationFailed;
            }
        }

        private void model_ValidationFailed(object sender,
            ValidationFailedEventArgs e)
        {
            // One warning box with an empty caption is shown per failed item; the cast requires
            // the application object to implement IMessageBoxService and throws otherwise.
            foreach (ValidationFailedItem item in e.FailedItems)
            {
                ((IMessageBoxService)System.Windows.Application.Current).Show(item.ErrorMessage, "",
                    MessageBoxResponse.OK, MessageBoxType.Warning);
            }
        }

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.Model != null)
            {
                this.Model.AddTip.ExecuteNow();

                // find the last tip and start editing it.

                PowerChekTip tip = this.Model.Tips.Last();

                // The new row's container is built only when the grid regenerates its rows, so the
                // lookup is deferred to Background priority, after layout and rendering.
                Dispatcher.BeginInvoke((Action)(() => {

                    // find the row, then the first cell, and focus it.

                    DataGridRow row = _dataGrid.ItemContainerGenerator
                        .ContainerFromItem(tip) as DataGridRow;
                    // If no container exists for the tip, for example because the row was not
                    // realized, nothing is focused or edited.
                    if (row != null)
                    {
                        DataGridCell cell = 
                            row.VisualChildren().OfType<DataGridCell>()
                            .FirstOrDefault(c => c.Column.DisplayIndex == 0);
                        if (cell != null)
                        {
                            cell.Focus();
                            // Set right before BeginEdit so the BeginningEdit handler it triggers
                            // sees a button-started edit.
                            _isProgrammaticBeginEdit = true;
                            _dataGrid.BeginEdit();
                        }
                    }

                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 with no selection, so the button then does nothing.
            if (_dataGrid.SelectedIndex >= 0)
            {
                DependencyObject row = _dataGrid.ItemContainerGenerator
                    .ContainerFromIndex(_dataGrid.SelectedIndex);

                if (row != null)
                {
                    DataGridCell cell =
                            row.VisualChildren().OfType<DataGridCell>()
                            .FirstOrDefault(c => c.Column.DisplayIndex == 0);
                    if (cell != null)
                    {
                        cell.Focus();
                        _isProgrammaticBeginEdit = true;
                        _dataGrid.BeginEdit();
                    }
                }
            }
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, or a selected item that is not a PowerChekTip, nothing is
            // deleted.
            PowerChekTip tip = _dataGrid.SelectedItem as PowerChekTip;
            if (tip != null && this.Model != null)
            {
                Model.DeleteTip.Execute(tip);
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            if (tb != null && e.Text != null)
            {
                // Whitespace typed into an empty box is rejected so a name cannot start with
                // spaces, non-blank text must pass StoredTip.IsValidName, and whitespace typed
                // into a non-empty box passes both checks.
                if (MiscUtils.IsNullOrEmpty(tb.Text) && e.Text.Trim().Length == 0)
                {
                    e.Handled = true;
                }
                else if (e.Text.Trim().Length > 0)
                {
                    if (!USBPowerMeter.StoredTip.IsValidName(e.Text.Trim()))
                    {
                        e.Handled = true;
                    }
                }
            }

            if (e.Handled)
            {
                // A rejected keystroke shows an "Error!" tooltip, which is removed again when it
                // closes.
                tb.ToolTip = "Error!";
                tb.ToolTipClosing += (object o, ToolTipEventArgs a) => { tb.ToolTip = null; };
            }
        }

        private void dataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only first-column edits get the deferred focus handling; every other path only
            // clears the flag below.
            if (e.Column != null && e.Column.DisplayIndex == 0 && e.Row != null)
            {
                DataGridCell cell = e.Row.VisualChildren().OfType<DataGridCell>()
                   .FirstOrDefault(c => c.Column.DisplayIndex == 0);
                if (cell != null)
                {
                    // in BeginEdit (hmm?) dig down and find the TipNameBox and 
                    // focus it

                    Dispatcher.BeginInvoke((Action)(() => {

                        // Runs later because the cell's editing text box exists only after the
                        // cell has switched into edit mode.
                        System.Windows.Controls.TextBox tb = cell.VisualChildren()
                            .OfType<System.Windows.Controls.TextBox>().FirstOrDefault();
                        if (tb != null)
                        {
                            tb.Focus();

                            // only programmatic BeginEdits should set to the end of the 
                            // text; otherwise, keep the caret position where the user
                            // double-clicked.

                            if (!_isProgrammaticBeginEdit)
                            {
                                // Places the caret just after the character under the mouse; with
                                // the pointer over index 2 the caret goes to 3.
                                tb.CaretIndex = 
                                    tb.GetCharacterIndexFromPoint(
                                            Mouse.GetPosition(tb), true) + 1;
                            }
                        }
                        // Cleared inside the deferred action, because the flag must last until it
                        // is read here.
                        _isProgrammaticBeginEdit = false;

                    }), System.Windows.Threading.DispatcherPriority.Background);

                    return;
                }
            }

            // Clears the flag for edits that skip the deferred focus, so it cannot carry over to a
            // later user edit.
            _isProgrammaticBeginEdit = false;
        }

        private void dataGrid_Error(object sender, ValidationErrorEventArgs e)
        {
            // Each error's content is turned into a string and blank ones are ignored; additions
            // and removals use the same text so that each pair matches the same entry in
            // ValidationErrors.
            switch (e.Action)
            {
                case ValidationErrorEventAction.Added:
                    
                    // Error was added to the binding target

                    string added = MiscUtils.TryToString(e.Error.ErrorContent);
                    if (! MiscUtils.IsNullOrWhiteSpace(added) && this.Model != null)
                    {
                        this.Model.ValidationErrors.Add(added);
                    }
                    break;

                case ValidationErrorEventAction.Removed:

                    // Error was removed from the binding target

                    string removed = MiscUtils.TryToString(e.Error.ErrorContent);
                    if (! MiscUtils.IsNullOrWhiteSpace(removed) && this.Model != null)
                    {
                        this.Model.ValidationErrors.Remove(removed);
                    }

                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Fails any string with leading or trailing whitespace, such as " tip" or "tip "; null and
    /// non-string values pass.
    /// </summary>
    class PowerChekTipNameSpaceRule : ValidationRule
    {
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
            string str = value as string;
            if (str != null)
            {
                if (str.Trim() != str)
                {
                    return new ValidationResult(false, "TipNameSpaceRule".Localize());
                }
            }
			return ValidationResult.ValidResult;
		}
    }

    /// <summary>
    /// Only trimmed lengths from 1 to 12 are checked with IsValidName, so a 13-character name is
    /// reported by the length rule instead of this one.
    /// </summary>
    class PowerChekTipNameASCIIRule : ValidationRule
    {
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
            string str = value as string;
            if (str != null)
            {
                if (str.Trim().Length > 0 &&
                    str.Trim().Length <= 12)
                {
                    if (! USBPowerMeter.StoredTip.IsValidName(str.Trim()))
                    {
                        return new ValidationResult(false, "TipNameASCIIRule".Localize());
                    }
                }
            }
			return ValidationResult.ValidResult;
		}
	}

    /// <summary>
    /// A trimmed length of 12 passes and 13 fails; empty or blank strings pass this rule.
    /// </summary>
    class PowerChekTipNameLengthRule : ValidationRule
    {
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
            string str = value as string;
            if (str != null)
            {
                if (str.Trim().Length > 0 &&
                    str.Trim().Length > 12)
                {
                    return new ValidationResult(false, "TipNameLengthRule".Localize());
                }
            }
			return ValidationResult.ValidResult;
		}
	}

}
