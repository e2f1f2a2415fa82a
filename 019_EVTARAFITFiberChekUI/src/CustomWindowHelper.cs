using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Reflection;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Attached properties and event handlers that give borderless windows their own chrome:
    /// dragging, edge and corner resizing, and maximizing to the working area in place of
    /// WindowState.Maximized.
    /// </summary>
    public class CustomWindowHelper
    {
        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.RegisterAttached("WindowStartupLocation", typeof(WindowStartupLocation), typeof(CustomWindowHelper),
                new FrameworkPropertyMetadata(WindowStartupLocation.Manual, OnWindowStartupLocationChanged));

        public static WindowStartupLocation GetWindowStartupLocation(DependencyObject d)
        {
            return (WindowStartupLocation)d.GetValue(WindowStartupLocationProperty);
        }

        public static void SetWindowStartupLocation(DependencyObject d, WindowStartupLocation value)
        {
            d.SetValue(WindowStartupLocationProperty, value);
        }

        private static void OnWindowStartupLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window w = d as Window;
            // The type check skips any value that is not a WindowStartupLocation, and anything
            // that is not a Window is ignored.
            if (w != null && e.NewValue is WindowStartupLocation)
            {
                w.WindowStartupLocation = (WindowStartupLocation)e.NewValue;
            }
        }

        public static readonly DependencyProperty IsDialogProperty = 
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(false));

        public static bool GetIsDialog(DependencyObject d)
        {
            return (bool)d.GetValue(IsDialogProperty);
        }

        public static void SetIsDialog(DependencyObject d, bool value)
        {
            d.SetValue(IsDialogProperty, value);
        }

        public static readonly DependencyProperty IsMainWindowProperty = 
            DependencyProperty.RegisterAttached("IsMainWindow", typeof(bool), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(false));

        public static bool GetIsMainWindow(DependencyObject d)
        {
            return (bool)d.GetValue(IsMainWindowProperty);
        }

        public static void SetIsMainWindow(DependencyObject d, bool value)
        {
            d.SetValue(IsMainWindowProperty, value);
        }


        public static readonly DependencyProperty FileMenuContentsProperty =
            DependencyProperty.RegisterAttached("FileMenuContents", typeof(object), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(null));

        public static object GetFileMenuContents(DependencyObject d)
        {
            return d.GetValue(FileMenuContentsProperty);
        }

        public static void SetFileMenuContents(DependencyObject d, object value)
        {
            d.SetValue(FileMenuContentsProperty, value);
        }

        /// <summary>
        /// Defines a static property that controls whether or not the window
        /// is maximized or not.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty =
            DependencyProperty.RegisterAttached("IsMaximized", typeof(bool), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(false));

        public static bool GetIsMaximized(DependencyObject d)
        {
            return (bool)d.GetValue(IsMaximizedProperty);
        }

        private static void SetIsMaximized(DependencyObject d, bool value)
        {
            d.SetValue(IsMaximizedProperty, value);
        }

        /// <summary>
        /// Holds the position and size from before maximizing. Rect.Empty means nothing has been
        /// stored yet, and restore is then skipped.
        /// </summary>
        private static readonly DependencyProperty MyRestoreBoundsProperty =
            DependencyProperty.RegisterAttached("MyRestoreBounds", typeof(Rect), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(Rect.Empty));

        private static Rect GetMyRestoreBounds(DependencyObject d)
        {
            return (Rect)d.GetValue(MyRestoreBoundsProperty);
        }

        private static void SetMyRestoreBounds(DependencyObject d, Rect value)
        {
            d.SetValue(MyRestoreBoundsProperty, value);
        }


        /// <summary>
        /// Defines the static property that controls the window's alternate
        /// title content.
        /// </summary>
        public static readonly DependencyProperty TitleAuxProperty =
            DependencyProperty.RegisterAttached("TitleAux", typeof(string), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets the window's alternate title contents.
        /// </summary>
        public static string GetTitleAux(DependencyObject d)
        {
            return (string)d.GetValue(TitleAuxProperty);
        }

        /// <summary>
        /// Sets the window's alternate title content.
        /// </summary>
        public static void SetTitleAux(DependencyObject d, string value)
        {
            d.SetValue(TitleAuxProperty, value);
        }


        /// <summary>
        /// Defines a static property that holds the last window activated event.
        /// </summary>
        private static readonly DependencyProperty LastActivateTimeProperty =
            DependencyProperty.RegisterAttached("LastActivateTime", typeof(DateTime), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(new DateTime()));

        /// <summary>
        /// Gets the window's last activated time (or when it is shown the first time).
        /// </summary>
        private static DateTime GetLastActivateTime(DependencyObject d)
        {
            return (DateTime)d.GetValue(LastActivateTimeProperty);
        }

        /// <summary>
        /// Sets the window's last activated time (usually when it got an activate event).
        /// </summary>
        private static void SetLastActivateTime(DependencyObject d, DateTime value)
        {
            d.SetValue(LastActivateTimeProperty, value);
        }

        /// <summary>
        /// Defines a static property that holds a flag for whether to register window activate event
        /// or not.
        /// </summary>
        public static readonly DependencyProperty RegisterActivatedEventProperty =
            DependencyProperty.RegisterAttached("RegisterActivatedEvent", typeof(bool), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(false, OnRegisterActivatedEventChanged));

        /// <summary>
        /// Gets the register window activate event flag.
        /// </summary>
        public static bool GetRegisterActivatedEvent(DependencyObject d)
        {
            return (bool)d.GetValue(RegisterActivatedEventProperty);
        }

        /// <summary>
        /// Sets the register window activate event flag.
        /// </summary>
        public static void SetRegisterActivatedEvent(DependencyObject d, bool value)
        {
            d.SetValue(RegisterActivatedEventProperty, value);
        }

        /// <summary>
        /// Handler for MyWindow.RegisterActivatedEvent changed.
        /// </summary>
        private static void OnRegisterActivatedEventChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window w = d as Window;
            // Setting the flag to true twice subscribes the handler twice, so one false removes
            // only one of the subscriptions.
            if (w != null)
            {
                // register activate event if the flag is true, else unregister the event
                if ((bool)e.NewValue)
                    w.Activated += Window_Activated;
                else
                    w.Activated -= Window_Activated;
            }
        }

        public static readonly DependencyProperty ResizeModeProperty =
            DependencyProperty.RegisterAttached("ResizeMode", typeof(ResizeMode), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata(ResizeMode.CanResize));

        public static ResizeMode GetResizeMode(DependencyObject d)
        {
            return (ResizeMode)d.GetValue(ResizeModeProperty);
        }

        public static void SetResizeMode(DependencyObject d, ResizeMode value)
        {
            d.SetValue(ResizeModeProperty, value);
        }
        /// <summary>
        /// Defines a static property that holds the old window MaxWidth when maximizing a window,
        /// to restore the old value when unmaximizing.
        /// </summary>
        private static readonly DependencyProperty UserMaxWidthProperty =
            DependencyProperty.RegisterAttached("UserMaxWidth", typeof(double), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata((double)Int32.MaxValue));

        private static double GetUserMaxWidth(DependencyObject d)
        {
            return (double)d.GetValue(UserMaxWidthProperty);
        }
        private static void SetUserMaxWidth(DependencyObject d, double value)
        {
            d.SetValue(UserMaxWidthProperty, value);
        }

        /// <summary>
        /// Defines a static property that holds the old window MaxHeight when maximizing a window,
        /// to restore the old value when unmaximizing.
        /// </summary>
        private static readonly DependencyProperty UserMaxHeightProperty =
            DependencyProperty.RegisterAttached("UserMaxHeight", typeof(double), typeof(CustomWindowHelper),
            new FrameworkPropertyMetadata((double)Int32.MaxValue));

        private static double GetUserMaxHeight(DependencyObject d)
        {
            return (double)d.GetValue(UserMaxHeightProperty);
        }
        private static void SetUserMaxHeight(DependencyObject d, double value)
        {
            d.SetValue(UserMaxHeightProperty, value);
        }

        /// <summary>
        /// Set on every close, so it is true only while the most recently closed window is the
        /// application's main window.
        /// </summary>
        public static bool IsMainWindowClosing { get; private set; }

        public static void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Drags that start on a resize Thumb are left to the thumb handlers; without this
            // check, resizing would move the window instead. Only the exact Thumb type is
            // excluded, not subclasses.
            if (e.LeftButton == MouseButtonState.Pressed && 
                e.OriginalSource != null && e.OriginalSource.GetType() != typeof(Thumb)) 
            {
                Window win = Window.GetWindow((DependencyObject)sender);
                // A maximized window must not be dragged off the working area it fills.
                if (win != null && !GetIsMaximized(win))
                    win.DragMove();
            }
        }

        public static void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow((DependencyObject)sender);
            if (win != null)
            {
                // notify our converter that it should use the defualt WindowStartupLocation when the main 
                // window reopens
                IsMainWindowClosing = System.Windows.Application.Current.MainWindow == win;
                win.Close();
            }
        }

        public static void maximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow((DependencyObject)sender);
            if (win != null)
            {
                if (GetIsMaximized(win))
                {
                    // unmaximize
                    SetIsMaximized(win, false);
                    // Restores the user's limits first, so the saved bounds below are clamped
                    // against the limits the window had before it was maximized.
                    win.MaxWidth = GetUserMaxWidth(win);
                    win.MaxHeight = GetUserMaxHeight(win);

                    Rect restore = GetMyRestoreBounds(win);
                    // Rect.Empty has infinite width and height, so this comparison detects bounds
                    // that were never saved.
                    if (restore != Rect.Empty)
                    {
                        win.Width = restore.Width;
                        win.Height = restore.Height;
                        win.Left = restore.X;
                        win.Top = restore.Y;
                    }
                }
                else
                {
                    // maximize
                    Rect restore = new Rect(win.Left, win.Top, win.Width, win.Height);
                    SetMyRestoreBounds(win, restore);
                    SetIsMaximized(win, true);
                    // The current limits are saved and then lifted, so a working area larger than
                    // the window's MaxWidth or MaxHeight can still be filled.
                    SetUserMaxWidth(win, win.MaxWidth);
                    SetUserMaxHeight(win, win.MaxHeight);
                    win.MaxWidth = Int32.MaxValue;
                    win.MaxHeight = Int32.MaxValue;

                    IntPtr handle;
                    // A custom window supplies its own handle; otherwise it is read from the
                    // window. Screen.FromHandle uses it to pick the monitor the window is on.
                    ICustomWindow customWindow = win as ICustomWindow;
                    if (customWindow != null)
                    {
                        handle = customWindow.Handle;
                    }
                    else
                    {
                        handle = win.GetHandle();
                    }

                    double scaleX, scaleY;
                    // The working area is in device pixels while Left, Top, Width and Height are
                    // in device-independent units. For example, at 144 DPI the scale is 1.5, so a
                    // 1920-pixel-wide area becomes 1280 units.
                    win.GetScreenDPIScale(out scaleX, out scaleY);
                    // Fallback when the screen scale is not available: read the non-public
                    // SystemParameters.Dpi through reflection and divide by 96. If that read
                    // fails, a scale of 1.0 is kept.
                    if (scaleX <= 0 || scaleY <= 0)
                    {
                        PropertyInfo sysDpi = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic);
                        scaleX = scaleY = 1.0;
                        if (sysDpi != null)
                        {
                            try
                            {
                                int dpi = (int)sysDpi.GetValue(null, null);
                                if (dpi > 0)
                                    scaleX = scaleY = dpi / 96.0;
                            }
                            catch
                            {
                            }
                        }
                    }

                    Forms.Screen scr = Forms.Screen.FromHandle(handle);
                    win.Left = scr.WorkingArea.Left / scaleX;
                    win.Top = scr.WorkingArea.Top / scaleY;
                    win.Width = scr.WorkingArea.Width / scaleX;
                    win.Height = scr.WorkingArea.Height / scaleY;
                }
            }
        }

        public static void minimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow((DependencyObject)sender);
            if (win != null && win.WindowState != WindowState.Minimized)
                win.WindowState = WindowState.Minimized;
        }

        public static void ShowMaximized(Window window)
        {
            // The origin 0,0 is stored as the restore position because the window has not been
            // placed yet; un-maximizing later puts it at the top-left corner.
            Rect restore = new Rect(0, 0, window.Width, window.Height);
            SetMyRestoreBounds(window, restore);
            SetIsMaximized(window, true);
            SetUserMaxWidth(window, window.MaxWidth);
            SetUserMaxHeight(window, window.MaxHeight);
            window.MaxWidth = Int32.MaxValue;
            window.MaxHeight = Int32.MaxValue;

            // The sizing waits for SourceInitialized because a window handle, which
            // Screen.FromHandle needs, exists only from that point on.
            window.SourceInitialized += (o, e) =>
            {
                Window win = (Window)o;
                IntPtr handle = win.GetHandle();

                double scaleX, scaleY;
                // A zero or negative scale would divide to infinity, so the fit is skipped.
                win.GetScreenDPIScale(out scaleX, out scaleY);
                if (scaleX <= 0 || scaleY <= 0)
                    return;

                Forms.Screen scr = Forms.Screen.FromHandle(handle);
                win.Left = scr.WorkingArea.Left / scaleX;
                win.Top = scr.WorkingArea.Top / scaleY;
                win.Width = scr.WorkingArea.Width / scaleX;
                win.Height = scr.WorkingArea.Height / scaleY;
            };

            // The handler above runs during Show, before the window is first drawn.
            window.Show();
        }

        /// <summary>
        /// Window.Activated event to keep track of the last activated time of the window.
        /// </summary>
        public static void Window_Activated(object sender, EventArgs e)
        {
            Window win = sender as Window;
            if (win != null)
                SetLastActivateTime(win, DateTime.Now);
        }

        /// <summary>
        /// Maximize the window when its title bar is double clicked. This is used when
        /// the title bar is our own in MyWindow-derived classes.
        /// Note: when you double click the title bar, it may activate the window first
        /// and then the double click event will trigger, which will cause the window to
        /// be maximized and user will not see the window activated event. To fix the issue, 
        /// let's check the last activate time, if the time is short, it is likely the window
        /// just got activated.
        /// </summary>
        public static void TitleBar_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            DateTime lastActivate = GetLastActivateTime(Window.GetWindow((DependencyObject)sender));
            // A double-click within 500 ms of activation is treated as the click that activated
            // the window and is ignored. Dialogs never maximize from the title bar.
            if ((DateTime.Now - lastActivate).TotalMilliseconds > 500 && !CustomWindowHelper.GetIsDialog(Window.GetWindow((DependencyObject)sender)))
                CustomWindowHelper.maximizeBtn_Click(sender, e);
        }

        /// <summary>
        /// This function changes the width of the window given the delta (which can
        /// be positive or negative). This method uses the window's ICustomWindow implementation
        /// for the host window and calls its ChangeWidth function to perform the needed
        /// width change.
        /// </summary>
        /// <param name="window">The window we're changing the geometry of.</param>
        /// <param name="customWindow">The custom window hosted by the window; this is used to
        /// let custom UIs perform their own width adjustments.</param>
        /// <param name="delta">The width adjustment we're trying to setup; can be positive or negative.</param>
        /// <param name="moveWindow">Whether or not to move the window's lefthand side position by the
        /// real width adjustment (i.e. window width).</param>
        private static void ChangeWidth(Window window, ICustomWindow customWindow, double delta, bool moveWindow)
        {
            // Configure the window to not use SizeToContent, so that we can stretch the window out.
            window.SizeToContent = SizeToContent.Manual;

            // perform the width adjustment, either using our custom window type or by directly adjusting
            // the window type by the width delta given.
            double realSizeAdjustment;
            // An ICustomWindow decides the change itself and returns the amount actually applied,
            // which may differ from the delta requested.
            if (customWindow != null)
            {
                realSizeAdjustment = customWindow.ChangeWidth(delta);
            }
            else
            {
                // standard custom window setup, ensures window size doesn't exceed the min/max width of the window
                double newWidth = window.ActualWidth + delta;
                // The width is clamped to MinWidth and MaxWidth. For example, with ActualWidth
                // 400, MinWidth 300 and a delta of -150, newWidth becomes 300 and the real
                // adjustment is -100.
                newWidth = Math.Min(Math.Max(newWidth, window.MinWidth), window.MaxWidth);

                // The clamped amount, not the raw delta, is what moves the left edge below, so the
                // right edge stays put when the clamp applies.
                realSizeAdjustment = newWidth - window.ActualWidth;

                // force the window to use the new width
                window.Width = newWidth;
            }
            
            // move the window in the opposite width adjustment the actual width change, since we're changing the
            // left-hand-side position of the window when changing the width.
            if (moveWindow)
                window.Left += -realSizeAdjustment;
        }

        /// <summary>
        /// This function changes the height of the window given the delta (which can
        /// be positive or negative). This method uses the window's ICustomWindow implementation
        /// for the host window and calls its ChangeHeight function to perform the needed
        /// height change.
        /// </summary>
        /// <param name="window">The window we're changing the geometry of.</param>
        /// <param name="customWindow">The custom window hosted by the window; this is used to
        /// let custom UIs perform their own height adjustments.</param>
        /// <param name="delta">The height adjustment we're trying to setup; can be positive or negative.</param>
        /// <param name="moveWindow">Whether or not to move the window's top position by the
        /// real height adjustment (i.e. window height).</param>
        private static void ChangeHeight(Window window, ICustomWindow customWindow, double delta, bool moveWindow)
        {
            // Configure the window to not use SizeToContent, so that we can stretch the window out.
            window.SizeToContent = SizeToContent.Manual;

            // perform the height adjustment, either using our custom window type or by directly adjusting
            // the window type by the height delta given.
            double realSizeAdjustment;
            // Same contract as ChangeWidth: the custom window returns the height it actually
            // applied.
            if (customWindow != null)
            {
                realSizeAdjustment = customWindow.ChangeHeight(delta);
            }
            else
            {
                double newHeight = window.ActualHeight + delta;

                // custom window setup, makes sure window doesn't exceed the min/max height
                newHeight = Math.Min(Math.Max(newHeight, window.MinHeight), window.MaxHeight);
                // As with width, the top edge is moved by the clamped amount so that the bottom
                // edge stays fixed.
                realSizeAdjustment = newHeight - window.ActualHeight;

                // force the window to use the new height
                window.Height = newHeight;
            }

            // move the window in the opposite width adjustment the actual width change, since we're changing the
            // top position of the window when changing the height.
            if (moveWindow)
                window.Top += -realSizeAdjustment;
        }

        /// <summary>
        /// Changes the hosting window's height; moves the top of the window
        /// up/down depending on whether the delta is positive or negative.
        /// </summary>
        public static void TopThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform height adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            // Resizing is blocked while the window is maximized, because the window must keep
            // filling the working area.
            if (window != null && !GetIsMaximized(window))
            {
                // invert the vertical delta since we want the window to get taller as we're moving up.
                ChangeHeight(window, customWindow, -e.VerticalChange, true);
            }
        }

        /// <summary>
        /// Changes the hosting window's width; the left-hand-side position
        /// of the window remains unchanged.
        /// </summary>
        public static void RightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform width adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // change the width, but do not move the lefthand side position of the window,
                // since we're just extending the right.
                ChangeWidth(window, customWindow, e.HorizontalChange, false);
            }
        }

        /// <summary>
        /// Changes the hosting window's width; invert the delta value so
        /// that the window position adjusts in the correct directions.
        /// </summary>
        public static void LeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform width adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // invert the horizontal delta since we want the window the adjust its left position
                // in the direction opposite the drag.
                ChangeWidth(window, customWindow, -e.HorizontalChange, true);
            }
        }

        /// <summary>
        /// Changes the hosting window's height; the top position of the window
        /// remains unchanged.
        /// </summary>
        public static void BottumThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform height adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // do not perform any positional adjustments since the top position is staying constant,
                // i.e. we're extending the bottom of the window out.
                ChangeHeight(window, customWindow, e.VerticalChange, false);
            }
        }

        /// <summary>
        /// Changes the hosting window's height and width; change height by inverting
        /// the sign of the height delta (so that the window goes in the opposite direction
        /// as dragged), and the top position of the window remains constant.
        /// </summary>
        public static void TopLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform height adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // invert the delta points since we want the window to move in the opposite direction as dragged
                ChangeWidth(window, customWindow, -e.HorizontalChange, true);
                // Width and height are applied separately, each clamped on its own, so a corner
                // drag can be limited along one axis only.
                ChangeHeight(window, customWindow, -e.VerticalChange, true);
            }
        }
        
        /// <summary>
        /// Changes the hosting window's height and width; change the top by inverting
        /// the sign of the height delta (so that the window continues to go up if its 
        /// getting taller in the vertial direction), and the top position of the window remains constant.
        /// </summary>
        public static void TopRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform height adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // invert the vertical delta since we want the window to take up the delta in the opposite direction as dragged.
                ChangeWidth(window, customWindow, e.HorizontalChange, false);
                ChangeHeight(window, customWindow, -e.VerticalChange, true);
            }
        }
        
        /// <summary>
        /// Change the hosting window's height and width; change the width adjustment by inverting
        /// the sign of the width delta (so that the window continues to go in the opposite direction
        /// in the horizontal direction as its dragged), and the height adjustment by not altering
        /// the top position.
        /// </summary>
        public static void BottumLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform width / height adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // invert the horizontal delta to let the window adjust its left position opposite the drag, and
                // increase its width the opposite way.
                ChangeWidth(window, customWindow, -e.HorizontalChange, true);
                ChangeHeight(window, customWindow, e.VerticalChange, false);
            }
        }

        /// <summary>
        /// Change the hosting window's height and width.
        /// </summary>
        public static void BottumRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // get the hosting window to perform width / height adjustments on
            Window window = Window.GetWindow((DependencyObject)sender);
            ICustomWindow customWindow = window as ICustomWindow;
            if (window != null && !GetIsMaximized(window))
            {
                // change the width and height delta values normally; don't modify the left side and
                // top positions since we're not moving anything.
                ChangeWidth(window, customWindow, e.HorizontalChange, false);
                ChangeHeight(window, customWindow, e.VerticalChange, false);
            }
        }
    }
}
