/*
 * Text box that exposes a read-only IsEmpty dependency property for bindings and triggers,
 * recomputed after every text change.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    // TextBox with readonly dependency property "IsEmpty".
    // "IsEmpty" is true if "Text" property is null or of length zero.
    // "IsEmpty" is false otherwise.
    class LicensingPageTextBox : TextBox
    {
        /// <summary>
        /// Registered read-only, so only code holding the key, this class and its subclasses, can
        /// set it. The default of true matches a box with no text yet.
        /// </summary>
        static readonly DependencyPropertyKey IsEmptyPropertyKey
                                             = DependencyProperty.RegisterReadOnly("IsEmpty",
                                                                                   typeof(bool),
                                                                                   typeof(LicensingPageTextBox),
                                                                                   new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;
        
        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
        }

        protected void SetIsEmpty(bool value)
        {
            SetValue(IsEmptyPropertyKey, value);
        }

        /// <summary>
        /// The base call runs first, so TextChanged handlers still see the previous IsEmpty value.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            SetIsEmpty(Text == null || Text.Length == 0);
        }
    }
}
