/*
 * Lets a selector run a command with its selected item on each selection change, set through an
 * attached property. Changing the property adds or removes one static SelectionChanged handler,
 * and that handler reads the current command back from the selector on each change, so no state is
 * kept for each selector.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// The attached property SelectionChangeCommand: a command that a selector (e.g. a combo box) executes with
    /// its newly selected item whenever its selection changes (when the command can execute).
    /// </summary>
    public static class SelectionChangeCommand
    {
        public static readonly DependencyProperty SelectionChangeCommandProperty = DependencyProperty.RegisterAttached(
            "SelectionChangeCommand", typeof(ICommand), typeof(SelectionChangeCommand), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetSelectionChangeCommand(this Selector selector)
        {
            return (ICommand)selector.GetValue(SelectionChangeCommandProperty);
        }

        public static void SetSelectionChangeCommand(this Selector selector, ICommand command)
        {
            selector.SetValue(SelectionChangeCommandProperty, command);
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = d as Selector;
            if (selector == null) return;
            // Removing first keeps the handler attached at most once when the command is replaced,
            // and leaves it detached when the command is set to null.
            selector.SelectionChanged -= Selector_SelectionChanged;
            if (e.NewValue != null) selector.SelectionChanged += Selector_SelectionChanged;
        }

        private static void Selector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var selector = (Selector)sender;
            ICommand command = selector.GetSelectionChangeCommand();
            // SelectedItem is null when the selection was cleared, and it is still passed to
            // CanExecute and Execute.
            if (command != null && command.CanExecute(selector.SelectedItem)) command.Execute(selector.SelectedItem);
        }
    }
}
