namespace EVTARA.FIT.FiberChek.UI.ORCA
{
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;

  using Xceed.Wpf.Toolkit;

  using EVTARA.FIT.DotNetCommons;

  /// <summary>
  /// A DoubleUpDown that also accepts "NA", stored as NaN, and blocks keys that can't form a
  /// number.
  /// </summary>
  internal class CustomDoubleUpDown : DoubleUpDown
  {
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      if (TextBox != null && e.Text.Length == 1)
      {
        if (e.Text == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
        {
          // Don't worry about the '-' because it must come before '.' and that's already checked. //
          e.Handled = TextBox.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
        }
        else if (e.Text == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
        {
          // allow negative only if not already there && caret is first && minimum doesn't forbid it. //
          e.Handled = !(TextBox.CaretIndex == 0 && !TextBox.Text.Contains(NumberFormatInfo.CurrentInfo.NegativeSign) && !(Minimum >= 0));
        }
        else if (e.Text.ToUpperInvariant() == "N")
        {
          // NA is the only condition in which N would be permitted //
          // Algorithm - ignore N if there's any text other than the N //
          e.Handled = !string.IsNullOrEmpty(TextBox.Text) && TextBox.SelectedText != TextBox.Text;
        }
        else if (e.Text.ToUpperInvariant() == "A")
        {
          // NA is the only condition in which A would be permitted //
          // Algorithm - ignore A if there's not already an N //
          e.Handled = TextBox.Text != "N" && TextBox.Text != "n";
        }
        else
        {
          e.Handled = !NumberFormatInfo.CurrentInfo.NativeDigits.Contains(e.Text);
        }

      }
      base.OnPreviewTextInput(e);
    }
    /// <summary>
    /// NaN shows as NA instead of the base formatting.
    /// </summary>
    protected override string ConvertValueToText()
    {
      if (Value.HasValue)
      {
        if (double.IsNaN(Value.Value))
        {
          return "NA";
        }
      }
      return base.ConvertValueToText();
    }
    protected override double? ConvertTextToValue(string text)
    { 
      if (text != null && text.Trim().ToUpperInvariant() == "NA")
      {
        return double.NaN;
      }
      return base.ConvertTextToValue(text);
    }
    /// <summary>
    /// Spinning from NA starts at 0 rather than doing arithmetic on NaN.
    /// </summary>
    protected override void OnIncrement()
    {
      if (Value.HasValue)
      {
        if (double.IsNaN(Value.Value))
        {
          Value = 0;
          return;
        }
      }
      base.OnIncrement();
    }

    protected override void OnDecrement()
    {
      if (Value.HasValue)
      {
        if (double.IsNaN(Value.Value))
        {
          Value = 0;
          return;
        }
      }
      base.OnDecrement();
    }

    /// <summary>
    /// Both spin directions stay on for NaN, since NaN compares false against Minimum and Maximum.
    /// </summary>
    protected override void SetValidSpinDirection()
    {
      ValidSpinDirections validDirections = ValidSpinDirections.None;
      if (Value.HasValue)
      {
        if (double.IsNaN(Value.Value))
        {
          validDirections |= ValidSpinDirections.Increase | ValidSpinDirections.Decrease;
        }
      }
      if (Value < Maximum || !Value.HasValue)
        validDirections |= ValidSpinDirections.Increase;
      if (Value > Minimum || !Value.HasValue)
        validDirections |= ValidSpinDirections.Decrease;
      if (Spinner != null)
        Spinner.ValidSpinDirection = validDirections;
    }

    /// <summary>
    /// NaN skips the base coercion so NA survives instead of being clamped.
    /// </summary>
    protected override object OnCoerceValue(object newValue)
    {
      if ((newValue is double) && double.IsNaN((double)newValue))
      {
        return newValue;
      }
      return base.OnCoerceValue(newValue);
    }
  }
}
