/*
 * Keeps a Color and its red, green and blue bytes as dependency properties that stay in sync both
 * ways. Changing Color writes the three components, updates the three numeric boxes and raises a
 * bubbling ColorChanged event. Changing a component rebuilds Color from the current value, and box
 * edits feed back through the components. Each Color change records the replaced color, which a
 * class-wide Undo binding restores. The loops end because WPF calls change callbacks only when a
 * value actually differs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EVTARA.FIT.FiberChek.UI
{
    public partial class ColorPickerUserControl : UserControl
    {
        #region Properties

        /// <summary>
        /// These are assigned in the static constructor, so they exist before any instance is
        /// built.
        /// </summary>
        public static DependencyProperty ColorProperty;
        public static DependencyProperty RedProperty;
        public static DependencyProperty GreenProperty;
        public static DependencyProperty BlueProperty;
        public static readonly RoutedEvent ColorChangedEvent;

        #endregion

        public ColorPickerUserControl()
        {
            InitializeComponent();
            SetUpCommands();
        }

        /// <summary>
        /// Null until the first Color change, so Undo stays disabled on a fresh control.
        /// </summary>
        private Color? previousColor = null;
        private void SetUpCommands()
        {
        }// end SetUpCommands()

        private static void UndoCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ColorPickerUserControl cpuc = (ColorPickerUserControl)sender;
            // Undo is enabled only once at least one Color change has been recorded.
            e.CanExecute = cpuc.previousColor.HasValue;
        }

        private static void UndoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ColorPickerUserControl cpuc = (ColorPickerUserControl)sender;
            // Undo itself sets Color, which records the current color as previous, so repeated
            // Undo toggles: black to red, Undo gives black with red saved, and Undo again gives
            // red.
            cpuc.Color = cpuc.previousColor.Value;
        }

        #region Constructor
        static ColorPickerUserControl()
        {
            ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPickerUserControl));
            // Default is opaque black, whose components match the byte defaults of zero for Red,
            // Green and Blue.
            ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(Colors.Black, new PropertyChangedCallback(OnColorChanged)));
            RedProperty = DependencyProperty.Register("Red", typeof(byte), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnColorRGBChanged)));
            GreenProperty = DependencyProperty.Register("Green", typeof(byte), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnColorRGBChanged)));
            BlueProperty = DependencyProperty.Register("Blue", typeof(byte), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnColorRGBChanged)));
            // A class-level binding lets every instance handle Undo without adding bindings per
            // instance.
            CommandManager.RegisterClassCommandBinding(typeof(ColorPickerUserControl), new CommandBinding(ApplicationCommands.Undo,
                                                                                                               new ExecutedRoutedEventHandler(UndoCommand_Executed),
                                                                                                               new CanExecuteRoutedEventHandler(UndoCommand_CanExecute)));
        }
        #endregion

        #region Custom Properties
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public byte Red
        {
            get { return (byte)GetValue(RedProperty); }
            set { SetValue(RedProperty, value); }
        }

        public byte Green
        {
            get { return (byte)GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); }
        }

        public byte Blue
        {
            get { return (byte)GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); }
        }

        #endregion

        #region DependencyProperty methods
        private static void OnColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorPickerUserControl ctrl = (ColorPickerUserControl)sender;
            Color old = (Color)e.OldValue;
            Color newer = (Color)e.NewValue;
            // Each component that changes triggers OnColorRGBChanged, which writes back a Color
            // equal to newer, so no further Color change follows.
            ctrl.Red = newer.R;
            ctrl.Green = newer.G;
            ctrl.Blue = newer.B;
            // Stores the replaced color for Undo.
            ctrl.previousColor = old;
            ctrl.OnColorChanged(old, newer);
        }

        private static void OnColorRGBChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorPickerUserControl ctrl = (ColorPickerUserControl)sender;

            // Copies the current Color struct, so alpha and the other two components are kept:
            // #FF102030 with Green set to 0x80 becomes #FF108030.
            Color color = ctrl.Color;

            if (e.Property == RedProperty)
                color.R = (byte)e.NewValue;
            else if (e.Property == GreenProperty)
                color.G = (byte)e.NewValue;
            else if (e.Property == BlueProperty)
                color.B = (byte)e.NewValue;

            ctrl.Color = color;
        }

        #endregion

        #region CLR selected event
        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private void OnColorChanged(Color oldValue, Color newValue)
        {
            // The event is raised before the boxes are updated, so handlers see the new Color
            // while the boxes still show the old values.
            RoutedPropertyChangedEventArgs<Color> arg = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue);
            arg.RoutedEvent = ColorPickerUserControl.ColorChangedEvent;
            RaiseEvent(arg);

            //update textboxes
            redTxtBx.Value = newValue.R;
            greenTxtBx.Value = newValue.G;
            blueTxtBx.Value = newValue.B;
        }
        #endregion

        /// <summary>
        /// Routes a box edit to the matching component; the cast to byte drops any fraction, so
        /// 12.7 becomes 12.
        /// </summary>
        private void colorTxtBx_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender == redTxtBx)
            {
                Red = (byte)e.NewValue;
            }
            else if (sender == greenTxtBx)
            {
                Green = (byte)e.NewValue;
            }
            else if (sender == blueTxtBx)
            {
                Blue = (byte)e.NewValue;
            }
        }
    }

}
