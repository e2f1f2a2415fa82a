/*
 * Xceed IntegerUpDown that lets only digits and a leading minus sign be typed, and turns blank
 * text into 0, or into null when AllowNullValue is set.
 */
using System;
using System.Linq;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Input;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.UI
{
    public class FCProInt32UpDown : IntegerUpDown
    {
        public bool AllowNullValue
        {
            get { return (bool)GetValue(AllowNullValueProperty); }
            set { SetValue(AllowNullValueProperty, value); }
        }

        public static readonly DependencyProperty AllowNullValueProperty =
            DependencyProperty.Register("AllowNullValue", typeof(bool), typeof(FCProInt32UpDown),
            new FrameworkPropertyMetadata(false));

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (TextBox != null && e.Text.Length == 1)
            {
                string currentTextBoxText = TextBox.Text;
                if (TextBox.SelectedText == TextBox.Text || TextBox.Text == null) // if we are replacing all, clear textbox
                    currentTextBoxText = "";

                // The decimal separator is always rejected. A minus sign is accepted only when the
                // caret is at 0, the text (treated as empty if fully selected) has no sign yet,
                // and Minimum is below 0 or null.
                if (e.Text == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                    e.Handled = true;
                else if (e.Text == NumberFormatInfo.CurrentInfo.NegativeSign)
                    e.Handled = !(TextBox.CaretIndex == 0 && !currentTextBoxText.Contains(NumberFormatInfo.CurrentInfo.NegativeSign)) || Minimum >= 0;
                else                
                    e.Handled = !(e.Text[0] >= '0' && e.Text[0] <= '9');                
            }

            base.OnPreviewTextInput(e);
        }        

        protected override int? ConvertTextToValue(string text)
        {
            // Empty or whitespace-only text becomes 0 by default, or null with AllowNullValue.
            // Other text goes to the base parser.
            if (string.IsNullOrWhiteSpace(text))
            {
                if (!this.AllowNullValue)
                    return 0;
                return null;
            }
            else
                return base.ConvertTextToValue(text);
        }
    }
}
