/*
 * Edits one criteria line: a label, a numeric text box, and either a second label or two radio
 * buttons. When a CriteriaLineItem arrives through SourceVM or the DataContext, its texts are
 * copied and its numeric settings are two-way bound to this control's dependency properties. Typed
 * text is committed by UpdateValue on Return, on focus loss, or on a mouse press over the radio
 * panel. Value is coerced into 0..MaxValue and rounded for integer types. Changes to Value or the
 * formatting properties redraw the text through UpdateText, and a sentinel "default" value is
 * shown as empty text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Globalization;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;
namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class CriteriaLineItemView : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(CriteriaLineItemView), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Set by OnSourceVMChanged: true for CriteriaLineItemEx items, false for plain items.
        /// </summary>
        public static readonly DependencyProperty ShowRadioButtonsProperty = DependencyProperty.Register(
            "ShowRadioButtons", typeof(bool), typeof(CriteriaLineItemView), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Every assignment rebinds the control through OnSourceVMChanged, including assigning
        /// null.
        /// </summary>
        public static readonly DependencyProperty SourceVMProperty = DependencyProperty.Register(
            "SourceVM", typeof(CriteriaLineItem), typeof(CriteriaLineItemView),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSourceVMChanged)));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool ShowRadioButtons
        {
            get { return (bool)GetValue(ShowRadioButtonsProperty); }
            set { SetValue(ShowRadioButtonsProperty, value); }
        }

        public CriteriaLineItem SourceVM
        {
            get { return (CriteriaLineItem)GetValue(SourceVMProperty); }
            set { SetValue(SourceVMProperty, value); }
        }

        private static void OnSourceVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CriteriaLineItemView)d).OnSourceVMChanged(e);
        }

        /// <summary>
        /// A plain item shows its SecondText as a label. A CriteriaLineItemEx instead shows two
        /// radio buttons whose selection is two-way bound to the item's IsPercentage. Either way,
        /// the five numeric properties are then bound two-way to the same-named item properties.
        /// </summary>
        protected virtual void OnSourceVMChanged(DependencyPropertyChangedEventArgs e)
        {
            CriteriaLineItem item = e.NewValue as CriteriaLineItem;
            if (item != null)
            {
                CriteriaLineItemEx itemEx = item as CriteriaLineItemEx;
                firstTxtBx.Text = item.FirstText;
                if (itemEx == null)
                {
                    secondTxtBx.Text = item.SecondText;
                    ShowRadioButtons = false;
                    // Drops any IsPercentage link left by a previous CriteriaLineItemEx, so the
                    // radio group no longer writes to that item.
                    BindingOperations.ClearBinding(radBtnGroup, RadioButtonGroup.SelectedItemProperty);
                }
                else
                {
                    ShowRadioButtons = true;
                    radBtnAbs.Content = itemEx.SecondTextA;
                    radBtnPerc.Content = itemEx.SecondTextB;
                    radBtnGroup.SetupBinding(RadioButtonGroup.SelectedItemProperty, item, "IsPercentage", BindingMode.TwoWay);
                }
                this.SetupBinding(ValueProperty, item, "Value", BindingMode.TwoWay);
                this.SetupBinding(NumberTypeProperty, item, "NumberType", BindingMode.TwoWay);
                this.SetupBinding(DefaultValueTypeProperty, item, "DefaultValueType", BindingMode.TwoWay);
                this.SetupBinding(MaxValueProperty, item, "MaxValue", BindingMode.TwoWay);
                this.SetupBinding(NumSignificantFiguresProperty, item, "NumSignificantFigures", BindingMode.TwoWay);
            }
            else
            {
                // With no item, texts are blanked and every binding is cleared. ClearBinding also
                // clears the local value, so each property falls back to its registered default,
                // e.g. Value returns to 0.
                firstTxtBx.Text = secondTxtBx.Text = string.Empty;
                radBtnAbs.Content = radBtnPerc.Content = null;
                BindingOperations.ClearBinding(radBtnGroup, RadioButtonGroup.SelectedItemProperty);
                BindingOperations.ClearBinding(this, ValueProperty);
                BindingOperations.ClearBinding(this, NumberTypeProperty);
                BindingOperations.ClearBinding(this, DefaultValueTypeProperty);
                BindingOperations.ClearBinding(this, MaxValueProperty);
                BindingOperations.ClearBinding(this, NumSignificantFiguresProperty);
            }
        }

        public CriteriaLineItemView()
        {
            InitializeComponent();

            // Only a CriteriaLineItem DataContext is forwarded; a null or other-typed context
            // leaves SourceVM unchanged.
            this.DataContextChanged += (o, e) =>
            {
                CriteriaLineItem item = e.NewValue as CriteriaLineItem;
                if (item != null)
                {
                    SourceVM = item;
                }
            };
        }

        /// <summary>
        /// Forwarded to the first grid column, so label columns of several instances line up inside
        /// a parent Grid that has a shared size scope.
        /// </summary>
        public static readonly DependencyProperty SharedSizeGroupProperty =
            DependencyProperty.Register("SharedSizeGroup", typeof(string), typeof(CriteriaLineItemView),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSharedSizeGroupChanged)));

        public string SharedSizeGroup
        {
            get { return (string)GetValue(SharedSizeGroupProperty); }
            set { SetValue(SharedSizeGroupProperty, value); }
        }

        static void OnSharedSizeGroupChanged(object sender,
          DependencyPropertyChangedEventArgs args)
        {
            ((CriteriaLineItemView)sender).firstColumn.SharedSizeGroup =
                (string)args.NewValue;
        }

        /// <summary>
        /// Every set passes through CoerceValue before OnValueChanged runs.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(CriteriaLineItemView),
            new FrameworkPropertyMetadata(0.0, OnValueChanged, CoerceValue));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty NumberTypeProperty = DependencyProperty.Register(
            "NumberType", typeof(NumberType), typeof(CriteriaLineItemView), new PropertyMetadata(NumberType.Decimal, OnNumberTypeChanged));

        public static readonly DependencyProperty DefaultValueTypeProperty = DependencyProperty.Register(
            "DefaultValueType", typeof(DefaultValueType), typeof(CriteriaLineItemView), new FrameworkPropertyMetadata(DefaultValueType.LowestThreshold, OnDefaultValueTypeChanged));

        /// <summary>
        /// Has no change callback, so lowering MaxValue does not re-clamp a Value that is already
        /// stored.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(double), typeof(CriteriaLineItemView), new FrameworkPropertyMetadata(Double.MaxValue));


        /// <summary>
        /// The default of -1 falls outside the 1..14 range that UpdateText uses for
        /// significant-figure formatting, so plain ToString is used.
        /// </summary>
        public static readonly DependencyProperty NumSignificantFiguresProperty = DependencyProperty.Register(
                    "NumSignificantFigures", typeof(int), typeof(CriteriaLineItemView),
            new FrameworkPropertyMetadata(-1,OnNumSigFigsChanged));
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public DefaultValueType DefaultValueType
        {
            get { return (DefaultValueType)GetValue(DefaultValueTypeProperty); }
            set { SetValue(DefaultValueTypeProperty, value); }
        }

        /// <summary>
        /// The upper clamp runs first, then the clamp to 0, then integer rounding. Math.Round
        /// rounds midpoints to even. Example with MaxValue 10 and Integer: 12.6 becomes 10, -3
        /// becomes 0, and 4.5 becomes 4.
        /// </summary>
        private static object CoerceValue(DependencyObject sender, object value)
        {
            CriteriaLineItemView obj = (CriteriaLineItemView)sender;

            if ((double)value > obj.MaxValue)
            {
                value = obj.MaxValue;
            }

            if ((double)value < 0)
            {
                value = 0d;
            }

            if (obj.NumberType == NumberType.Integer)
            {
                value = Math.Round((double)value);
            }

            return value;
        }
        /// <summary>
        /// While UpdateValue is committing typed text, the redraw is skipped so the user's text is
        /// not reformatted mid-commit; UpdateValue rewrites the text itself only when needed.
        /// </summary>
        private static void OnValueChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CriteriaLineItemView obj = (CriteriaLineItemView)sender;

            if (!obj.valueUpdateInProgress)
            {
                obj.UpdateText();
            }
        }

        private static void OnNumSigFigsChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CriteriaLineItemView obj = (CriteriaLineItemView)sender;
            obj.UpdateText();
        }
        /// <summary>
        /// Checks run in priority order. A default value shows empty text; an integer type shows
        /// the rounded whole number; a decimal with 1..14 significant figures uses the current
        /// culture; anything else uses ToString. Example: Integer with Value 2.5 shows "2".
        /// </summary>
        private void UpdateText()
        {
            if (IsDefaultValue == true)
            {
                numberBox.Text = string.Empty;
            }
            else if (NumberType == NumberType.Integer)
            {
                numberBox.Text = Convert.ToInt32(Math.Round(Value)).ToString();
            }
            else if ((0 < NumSignificantFigures) && (NumSignificantFigures < 15))
            {


                numberBox.Text = MiscUtils.RoundToSigFigsString(Value, NumSignificantFigures,System.Globalization.CultureInfo.CurrentCulture);
            }

            else
            {
                numberBox.Text = Value.ToString();
            }
        }

        private static void OnDefaultValueTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CriteriaLineItemView obj = (CriteriaLineItemView)sender;
            obj.UpdateText();
        }

        private static void OnNumberTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CriteriaLineItemView obj = (CriteriaLineItemView)sender;
            obj.UpdateText();
        }

        /// <summary>
        /// Treats a value equal to MaxValue as default too. Example: Integer with MaxValue 100 and
        /// an empty box gives GetDefaultValue 2147483647, which coerces to 100. That 100 still
        /// counts as default, so it is drawn as empty text.
        /// </summary>
        private bool IsDefaultValue
        {
            get
            {
                if (DefaultValueType == DefaultValueType.HighestThreshold)
                {
                    return Value == 0;
                }
                else if (NumberType == NumberType.Integer)
                {
                    return Value == Convert.ToDouble(Int32.MaxValue) || Value == MaxValue;
                }
                else
                {
                    return Value == Double.MaxValue || Value == MaxValue;
                }

            }
        }

        public NumberType NumberType
        {
            get { return (NumberType)GetValue(NumberTypeProperty); }
            set { SetValue(NumberTypeProperty, value); }
        }
        public int NumSignificantFigures
        {
            get { return (int)GetValue(NumSignificantFiguresProperty); }
            set { SetValue(NumSignificantFiguresProperty, value); }
        }
        /// <summary>
        /// Accepts one decimal separator, and only for non-integer types. Any other input must
        /// equal a single native digit of the current culture, so signs, letters and
        /// multi-character input are rejected.
        /// </summary>
        private void numberBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                e.Handled = numberBox.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) || NumberType == NumberType.Integer;
            }
            else if (!NumberFormatInfo.CurrentInfo.NativeDigits.Contains(e.Text))
            {
                e.Handled = true;
            }
        }

        private void numberBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //to avoid sound when pressing spacebar
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // The commit is queued on the dispatcher rather than run inside the key handler,
                // so the key event completes first.
                Dispatcher.BeginInvoke(new Action(() => { UpdateValue(); }));
            }
        }

        private void numberBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// The flag stays set across the whole commit so coercion-triggered changes do not redraw
        /// the text. Empty text maps to the sentinel default. Otherwise the text is parsed with the
        /// current culture, and a failed parse is retried after TransformFullWidthChars.
        /// </summary>
        private void UpdateValue()
        {
            valueUpdateInProgress = true;
            if (string.IsNullOrEmpty(numberBox.Text))
            {
                Value = GetDefaultValue();
            }
            else
            {
                double newValue = 0;
                bool wasNormalized = false;

                bool bParseSucceeded = double.TryParse(numberBox.Text, out newValue);

                if (bParseSucceeded == false) // try parse
                {
                    //east-asian numerical characters
                    bParseSucceeded = double.TryParse(TransformFullWidthChars(numberBox.Text), out newValue);
                    if (bParseSucceeded == true)
                    {
                        wasNormalized = true;
                    }
                }

                // A failed parse leaves Value untouched; newValue then holds 0 from TryParse.
                if (bParseSucceeded == true)
                {
                    Value = newValue;
                }

                // The text is rewritten when coercion altered the parsed number, when parsing
                // failed, or when normalization was needed. Example: MaxValue 50 and text "70"
                // give Value 50, so the box becomes "50". Text "abc" restores the current Value's
                // text.
                if (Value != newValue || bParseSucceeded == false || wasNormalized == true)
                {
                    if (NumberType == NumberType.Integer)
                    {
                        numberBox.Text = Convert.ToInt32(Math.Round(Value)).ToString();
                    }
                    else
                    {
                        numberBox.Text = Value.ToString();
                    }
                }
            }

            valueUpdateInProgress = false;
        }
        /// <summary>
        /// Shifts each character above 65280 down by 65248 and leaves all other characters
        /// unchanged, producing text that double.TryParse can retry.
        /// </summary>
        private string TransformFullWidthChars(string s)
        {
            StringBuilder sb = new StringBuilder(s);
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] > 65280)
                    sb[i] -= (char)65248;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the sentinel that IsDefaultValue recognises: 0 for HighestThreshold, 2147483647
        /// (Int32.MaxValue) for integer types, and Double.MaxValue otherwise. Coercion may lower it
        /// to MaxValue.
        /// </summary>
        private double GetDefaultValue()
        {
            if (DefaultValueType == DefaultValueType.HighestThreshold)
            {
                return 0;
            }
            else if (NumberType == NumberType.Integer)
            {
                return 2147483647;
            }
            else
            {
                return double.MaxValue;
            }
        }

        /// <summary>
        /// Commits on leaving the box, then redraws with plain ToString. Significant-figure
        /// formatting is not applied here, so the text can differ from what UpdateText would show.
        /// </summary>
        private void numberBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateValue();

            if (IsDefaultValue == false)
            {
                //always display current value, even if no change
                numberBox.Text = Value.ToString();
            }

        }

        private void numberBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Deferred to Background priority so it runs after the TextBox's own double-click word
            // selection, leaving the whole text selected.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                numberBox.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// The preview event fires before a radio button handles the click, so pending typed text
        /// is committed before IsPercentage changes.
        /// </summary>
        private void radBtnPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateValue();

            if (IsDefaultValue == false)
            {
                //always display current value, even if no change
                numberBox.Text = Value.ToString();
            }

        }

        /// <summary>
        /// True only while UpdateValue runs; OnValueChanged reads it to suppress redraws during
        /// that time.
        /// </summary>
        private bool valueUpdateInProgress;
    }
}
