/*
 * A Border that can stop keyboard, mouse button, mouse wheel and text input from reaching the
 * elements inside it. Each preview override first runs the base handler and then sets Handled from
 * BlockAllUserInput. A handled tunneling event is not delivered to the normal handlers of
 * descendants.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace EVTARA.FIT.FiberChek.UI
{
    internal class InputBlockingBorder : Border
    {
        /// <summary>
        /// The default is false, so input passes through until the property is set to true, for
        /// example by a binding.
        /// </summary>
        public static readonly DependencyProperty BlockAllUserInputProperty =
            DependencyProperty.Register("BlockAllUserInput", typeof (bool), typeof (InputBlockingBorder),
                                        new FrameworkPropertyMetadata(false));

        public bool BlockAllUserInput
        {
            get { return (bool) GetValue(BlockAllUserInputProperty); }
            set { SetValue(BlockAllUserInputProperty, value); }
        }

        #region overrides

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // When blocking is off this assigns false, so the event continues down the tree. The
            // same pattern is repeated for key up, mouse down and up, wheel and text input.
            e.Handled = BlockAllUserInput;
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            e.Handled = BlockAllUserInput;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            e.Handled = BlockAllUserInput;
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            e.Handled = BlockAllUserInput;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            e.Handled = BlockAllUserInput;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            e.Handled = BlockAllUserInput;
        }

        #endregion
    }
}
