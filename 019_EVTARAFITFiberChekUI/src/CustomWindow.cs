/*
 * Provides a WPF window whose title bar, close, maximize and minimize buttons and resize grips
 * come from named template parts, which OnApplyTemplate looks up and wires to handlers here.
 * Maximizing does not use WindowState.Maximized. It sets IsMaximized, saves the current bounds and
 * the user's MaxWidth and MaxHeight, lifts those caps, and sizes the window to its screen's
 * working area divided by the DPI scale; restoring reverses these steps. Display-setting changes
 * and state changes re-fit a maximized window, or defer EnsureFitsOnScreen through a pending flag
 * while the window is minimized. A border window, when one is present, follows this window's
 * position and size and is hidden while the window is maximized or minimized.
 */
#region

using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Logging;
using Microsoft.Win32;
using Screen = System.Windows.Forms.Screen;

#endregion

namespace EVTARA.FIT.FiberChek.UI
{
    public class CustomWindow : Window
    {
        #region Constructor

        static CustomWindow()
        {
            // Points DefaultStyleKey at this type so the style keyed by CustomWindow supplies the
            // template whose PART_ elements OnApplyTemplate wires up; without it the window falls
            // back to the base Window style and none of those parts exist.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (CustomWindow), new FrameworkPropertyMetadata(typeof (CustomWindow)));
        }

        #endregion

        #region Dependency Properties

        // Maximized CLR property (maps to IsMaximizedProperty dependency property)
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register(
            "IsMaximized",
            typeof (bool),
            typeof (CustomWindow),
            new FrameworkPropertyMetadata(false, OnIsMaximizedChanged));

        /// <summary>
        /// This is the class's own maximized flag, kept apart from WindowState; the resize grips,
        /// title-bar drag and maximize button all check it, and each change calls the virtual
        /// OnIsMaximizedChanged.
        /// </summary>
        public bool IsMaximized
        {
            get { return (bool) GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }

        public static readonly DependencyProperty IsDialogProperty = DependencyProperty.Register(
            "IsDialog",
            typeof (bool),
            typeof (CustomWindow),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When true, a title-bar double-click never toggles maximize; the maximize button itself
        /// does not check this flag.
        /// </summary>
        public bool IsDialog
        {
            get { return (bool) GetValue(IsDialogProperty); }
            set { SetValue(IsDialogProperty, value); }
        }

        public static readonly DependencyProperty IsMainWindowProperty = DependencyProperty.Register(
            "IsMainWindow",
            typeof (bool),
            typeof (CustomWindow),
            new FrameworkPropertyMetadata(false));

        public bool IsMainWindow
        {
            get { return (bool) GetValue(IsMainWindowProperty); }
            set { SetValue(IsMainWindowProperty, value); }
        }

        public static readonly DependencyProperty TitleBarTextProperty = DependencyProperty.Register("TitleBarText",
                                                                                                     typeof (string),
                                                                                                     typeof (CustomWindow),
                                                                                                     new FrameworkPropertyMetadata(
                                                                                                         null));

        public string TitleBarText
        {
            get { return (string) GetValue(TitleBarTextProperty); }
            set { SetValue(TitleBarTextProperty, value); }
        }

        public static readonly DependencyProperty CanResizeProperty = DependencyProperty.Register("CanResize", typeof (bool), typeof (CustomWindow),
                                                                                        new FrameworkPropertyMetadata(true));

        public bool CanResize
        {
            get { return (bool) GetValue(CanResizeProperty); }
            set { SetValue(CanResizeProperty, value); }
        }

        public static readonly DependencyProperty FileMenuProperty = DependencyProperty.Register("FileMenu",
                                                                                                 typeof (object),
                                                                                                 typeof (CustomWindow),
                                                                                                 new FrameworkPropertyMetadata(
                                                                                                     null,
                                                                                                     OnFileMenuChanged));

        /// <summary>
        /// Any object can be stored here; OnFileMenuChanged and LogicalChildren keep it in this
        /// window's logical tree so it takes part in resource lookup and inherited property values.
        /// </summary>
        public object FileMenu
        {
            get { return GetValue(FileMenuProperty); }
            set { SetValue(FileMenuProperty, value); }
        }

        public static readonly DependencyProperty StartupLocationProperty = DependencyProperty.Register("StartupLocation",
                                                                                                        typeof (WindowStartupLocation),
                                                                                                        typeof (CustomWindow),
                                                                                                        new FrameworkPropertyMetadata(
                                                                                                            WindowStartupLocation.Manual,
                                                                                                            OnStartupLocationChanged));

        /// <summary>
        /// Mirrors its value into Window.WindowStartupLocation, which is a plain CLR property;
        /// because the callback runs only on a change, leaving this at its Manual default never
        /// touches WindowStartupLocation.
        /// </summary>
        public WindowStartupLocation StartupLocation
        {
            get { return (WindowStartupLocation) GetValue(StartupLocationProperty); }
            set { SetValue(StartupLocationProperty, value); }
        }

        public static readonly DependencyProperty TitleBarStyleProperty = DependencyProperty.Register("TitleBarStyle",
                                                                                             typeof (CustomWindowTitleBarStyle),
                                                                                             typeof (CustomWindow),
                                                                                             new FrameworkPropertyMetadata(
                                                                                                 CustomWindowTitleBarStyle.
                                                                                                     Normal));

        public CustomWindowTitleBarStyle TitleBarStyle
        {
            get { return (CustomWindowTitleBarStyle) GetValue(TitleBarStyleProperty); }
            set { SetValue(TitleBarStyleProperty, value); }
        }

        public static readonly DependencyProperty CanMinimizeProperty = DependencyProperty.Register("CanMinimize", typeof (bool), typeof (CustomWindow),
                                                                                           new FrameworkPropertyMetadata(true));

        public bool CanMinimize
        {
            get { return (bool) GetValue(CanMinimizeProperty); }
            set { SetValue(CanMinimizeProperty, value); }
        }

        public static readonly DependencyProperty CanMaximizeProperty = DependencyProperty.Register("CanMaximize", typeof (bool), typeof (CustomWindow),
                                                                                           new FrameworkPropertyMetadata(true));

        public bool CanMaximize
        {
            get { return (bool) GetValue(CanMaximizeProperty); }
            set { SetValue(CanMaximizeProperty, value); }
        }

        #endregion

        #region Data Members

        //
        // Logger
        //
        private static ILogger Logger = LoggingService.GetLogger("CustomWindow");

        //
        // Last time any window of this type was activated
        // This is used by TitleBarPart to eliminate a "fake" double-click
        //
        private DateTime _lastActivateTime;

        //
        // When the display settings change, This flag indicates that we need to
        // re-fit the window to the screen when it gets out of the minimized state
        //
        private bool _pendingEnsureFitsOnScreen;

        //
        // The user may have already set maxwidth/maxheight and we need to restore it.
        //
        private double _userMaxWidth = Int32.MaxValue;
        /// <summary>
        /// Both caps start at Int32.MaxValue, the same value maximizing writes into MaxWidth and
        /// MaxHeight, and are overwritten with the user's values each time the window is maximized.
        /// </summary>
        private double _userMaxHeight = Int32.MaxValue;

        //
        // The "border window"
        //
        private System.Windows.Window _borderWindow;

        //
        // Our HWND
        //
        private HwndSource _hwndSource;

        /// <summary>
        /// Bounds that the maximize button restores to; while this stays Rect.Empty, the restore
        /// path resets only the size caps and leaves position and size untouched.
        /// </summary>
        private Rect _myRestoreBounds = Rect.Empty;

        #endregion

        //
        // Constructor
        //
        public CustomWindow()
        {
            // SystemEvents is static and holds this handler, and through it the window, until
            // OnClosed removes it.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            Loaded += this_Loaded;
            LocationChanged += this_LocationChanged;
            SizeChanged += this_SizeChanged;
        }

        private void this_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_borderWindow != null)
            {
                // The border window is kept 20 units larger than this window on each side, so an
                // 800 by 600 window gets an 840 by 640 border, matching the 20-unit offsets
                // applied to Top and Left in this_LocationChanged.
                _borderWindow.Width = ActualWidth + 40;
                _borderWindow.Height = ActualHeight + 40;
            }
        }


        private void this_LocationChanged(object sender, EventArgs e)
        {
            if (_borderWindow != null)
            {
                _borderWindow.Top = Top - 20;
                _borderWindow.Left = Left - 20;
            }
        }

       

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            bool canResize = CanResize;
        }

        //
        // Hook our WndProc to handle certain messages
        //
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND exists only from SourceInitialized on, so this is the earliest point at
            // which a message hook can be attached; the source is stored so OnClosed can remove
            // the same hook.
            var wih = new WindowInteropHelper(this);
            wih.EnsureHandle();
            _hwndSource = HwndSource.FromHwnd(wih.Handle);
            _hwndSource.AddHook(MyWinProc);
        }

        /// <summary>
        /// The base hook returns zero and leaves handled false, so every message continues to WPF's
        /// normal processing; derived windows override it to intercept messages.
        /// </summary>
        protected virtual IntPtr MyWinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            //
            // Close the border window as well.
            //
            if (_borderWindow != null)
            {
                _borderWindow.Close();
            }

            // Removing the static handler stops display changes from re-fitting a closed window
            // and releases the reference SystemEvents held to it.
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;

            if (_hwndSource != null)
            {
                _hwndSource.RemoveHook(MyWinProc);
            }
        }

        /// <summary>
        /// Display setting changed
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.Debug("");
            // A maximized window is re-fitted to the working area of the screen holding its
            // handle; the pending flag is also set so that a later restore runs EnsureFitsOnScreen
            // on the saved bounds.
            if (IsMaximized)
            {
                IntPtr hwnd;
                // A window that implements ICustomWindow supplies its own handle; any other window
                // falls back to the GetHandle extension.
                var customWindow = this as ICustomWindow;
                if (customWindow != null)
                {
                    hwnd = customWindow.Handle;
                }
                else
                {
                    hwnd = this.GetHandle();
                }
                double dx, dy;
                this.GetScreenDPIScale(out dx, out dy);
                // Screen reports the working area in pixels, and each value is divided by the
                // scale to get WPF units; for example, a 2560 by 1400 working area at scale 1.25
                // gives 2048 by 1120. A scale of zero or less would give infinite or negative
                // sizes, so the re-fit is abandoned.
                if (dx <= 0 || dy <= 0)
                {
                    Logger.Warn("Failed to get screen dpi. Cannot re-fit window to screen.");
                    return;
                }
                Screen screen = Screen.FromHandle(hwnd);
                Left = screen.WorkingArea.Left / dx;
                Top = screen.WorkingArea.Top / dy;
                Width = screen.WorkingArea.Width / dx;
                Height = screen.WorkingArea.Height / dy;
                _pendingEnsureFitsOnScreen = true;
            }
            else
            {
                // EnsureFitsOnScreen is not run on a minimized window; the flag makes
                // OnStateChanged run it once the window leaves the minimized state.
                if (WindowState != WindowState.Minimized)
                {
                    this.EnsureFitsOnScreen();
                }
                else
                {
                    _pendingEnsureFitsOnScreen = true;
                }
            }
        }

        /// <summary>
        /// State changed
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            // The window is re-fitted only outside the minimized state: a maximized window is
            // sized to its screen's working area again, and otherwise a fit deferred by
            // OnDisplaySettingsChanged is applied now.
            if (WindowState != WindowState.Minimized)
            {
                if (IsMaximized)
                {
                    IntPtr hwnd;
                    var customWindow = this as ICustomWindow;
                    if (customWindow != null)
                    {
                        hwnd = customWindow.Handle;
                    }
                    else
                    {
                        hwnd = this.GetHandle();
                    }
                    double dx, dy;
                    this.GetScreenDPIScale(out dx, out dy);
                    // Returning here on a failed DPI lookup also leaves the pending flag set and
                    // skips the border-window update below.
                    if (dx <= 0 || dy <= 0)
                    {
                        Logger.Warn("Failed to get screen dpi. Cannot re-fit window to screen.");
                        return;
                    }
                    Screen screen = Screen.FromHandle(hwnd);
                    Left = screen.WorkingArea.Left / dx;
                    Top = screen.WorkingArea.Top / dy;
                    Width = screen.WorkingArea.Width / dx;
                    Height = screen.WorkingArea.Height / dy;
                }
                else if (_pendingEnsureFitsOnScreen)
                {
                    this.EnsureFitsOnScreen();
                }
                // The flag is cleared in both branches, so a maximized window that reaches this
                // point no longer re-fits its saved bounds when it is later restored.
                _pendingEnsureFitsOnScreen = false;
            }

            // The border window is shown only while the window is neither maximized nor minimized.
            if (_borderWindow != null)
            {
                if (IsMaximized)
                {
                    _borderWindow.Hide();
                }
                else
                {
                    if (WindowState == WindowState.Minimized)
                    {
                        _borderWindow.Hide();
                    }
                    else
                    {
                        _borderWindow.Show();
                    }
                }
            }
        }

        public void ShowMaximized()
        {
            System.Windows.Window window = this;
            // The restore bounds use the current Width and Height at position 0,0, so the first
            // restore through the maximize button places the window at screen coordinates 0,0 at
            // that size.
            var rect = new Rect(0, 0, window.Width, window.Height);
            _myRestoreBounds = rect;
            IsMaximized = true;
            _userMaxWidth = window.MaxWidth;
            _userMaxHeight = window.MaxHeight;
            // Lifting the caps before the deferred resize keeps a smaller user MaxWidth or
            // MaxHeight from clamping the working-area size; the saved values are put back when
            // the window is restored.
            window.MaxWidth = Int32.MaxValue;
            window.MaxHeight = Int32.MaxValue;
            // The handle and the screen are only known once the source exists, so the fit to the
            // working area is deferred to SourceInitialized. A zero DPI scale skips the fit, as in
            // the other paths.
            window.SourceInitialized += (o, _) =>
                                            {
                                                var w = (System.Windows.Window) o;
                                                IntPtr hwnd = w.GetHandle();
                                                double dx, dy;
                                                w.GetScreenDPIScale(out dx, out dy);
                                                if (dx <= 0 || dy <= 0)
                                                {
                                                    Logger.Warn("Failed to get screen dpi. Cannot re-fit window to screen.");
                                                    return;
                                                }
                                                Screen screen = Screen.FromHandle(hwnd);
                                                w.Left = screen.WorkingArea.Left / dx;
                                                w.Top = screen.WorkingArea.Top / dy;
                                                w.Width = screen.WorkingArea.Width / dx;
                                                w.Height = screen.WorkingArea.Height / dy;
                                            };
            window.Show();
        }

        /// <summary>
        /// Hook some control event handler, it usually doesn't work in a mess constructor(and may clutter the event model)
        /// However, we can try.
        /// These parts may be replaced by user. That is the spirit of generic.
        /// So we find the part control by its name instead of routinely create a wrapped class.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //
            // Hook up event handlers for the GUI components
            //

            var titleBar = GetTemplateChild("PART_TitleBar") as Grid;
            // Every part is optional: a missing part, or one whose type differs from the cast,
            // just leaves that behaviour unwired.
            if (titleBar != null)
            {
                titleBar.MouseMove += titleBar_MouseMove;
            }

            var titleBarPart = GetTemplateChild("PART_TitleBarPart") as Control;
            if (titleBarPart != null)
            {
                titleBarPart.MouseDoubleClick += titleBarPart_MouseDoubleClick;
            }

            var closeBtn = GetTemplateChild("PART_CloseButton") as Button;
            if (closeBtn != null)
            {
                closeBtn.Click += closeBtn_Click;
            }

            //
            // FCSpectraWindow has titlebar same to the other custom windows, so it uses 2 parts
            //
            var maximizeBtn = GetTemplateChild("PART_maximize") as Button;
            if (maximizeBtn != null)
            {
                maximizeBtn.Click += maximizeBtn_Click;
            }

            // Both names lead to maximizeBtn_Click, so a template holding both parts toggles the
            // same state from either button.
            maximizeBtn = GetTemplateChild("PART_max2Btn") as Button;
            if (maximizeBtn != null)
            {
                maximizeBtn.Click += maximizeBtn_Click;
            }

            // The part is looked up as ButtonBase, so any button type with a Click event can serve
            // as the minimize part.
            var minimizeBtn = GetTemplateChild("PART_minimize") as ButtonBase;

            if (minimizeBtn != null)
            {
                minimizeBtn.Click += minimizeBtn_Click;
            }

            var topThumb = GetTemplateChild("PART_TopThumb") as Thumb;
            if (topThumb != null)
            {
                topThumb.DragDelta += TopThumb_DragDelta;
            }

            var leftThumb = GetTemplateChild("PART_LeftThumb") as Thumb;
            if (leftThumb != null)
            {
                leftThumb.DragDelta += LeftThumb_DragDelta;
            }

            // Unlike the other grips, the right grip is wired only when it is a WindowChromeThumb,
            // so a plain Thumb under this name is ignored.
            var rightThumb = GetTemplateChild("PART_RightThumb") as WindowChromeThumb;
            if (rightThumb != null)
            {
                rightThumb.DragDelta += RightThumb_DragDelta;
            }

            var bottomThumb = GetTemplateChild("PART_BottomThumb") as Thumb;
            if (bottomThumb != null)
            {
                bottomThumb.DragDelta += BottomThumb_DragDelta;
            }

            var topLeftThumb = GetTemplateChild("PART_TopLeftThumb") as Thumb;
            if (topLeftThumb != null)
            {
                topLeftThumb.DragDelta += TopLeftThumb_DragDelta;
            }

            var topRightThumb = GetTemplateChild("PART_TopRightThumb") as Thumb;
            if (topRightThumb != null)
            {
                topRightThumb.DragDelta += TopRightThumb_DragDelta;
            }

            var bottomLeftThumb = GetTemplateChild("PART_BottomLeftThumb") as Thumb;
            if (bottomLeftThumb != null)
            {
                bottomLeftThumb.DragDelta += BottomLeftThumb_DragDelta;
            }

            var bottomRightThumb = GetTemplateChild("PART_BottomRightThumb") as Thumb;
            if (bottomRightThumb != null)
            {
                bottomRightThumb.DragDelta += BottomRightThumb_DragDelta;
            }
        }

        //
        // Whenever any window is activated -- store for use by the titlebar
        //
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // titleBarPart_MouseDoubleClick reads this time and ignores double-clicks that arrive
            // within 500 ms of it.
            _lastActivateTime = DateTime.Now;

            // The application is notified only when the current Application is of type App; under
            // any other Application class this step is skipped.
            var app = System.Windows.Application.Current as App;
            if (app != null)
            {
                app.OnWindowActivated(this);
            }
        }

        //
        // Move window as appropriate
        //
        private void titleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so that check comes first; presses
            // that start on a Thumb resize the window instead of moving it, and a maximized window
            // cannot be dragged.
            if ((e.LeftButton == MouseButtonState.Pressed) &&
                (e.OriginalSource != null) &&
                (e.OriginalSource.GetType() != typeof (Thumb)) &&
                (IsMaximized == false))
            {
                DragMove();
            }
        }

        //
        // Maximize or restore the window as appropriate
        // Based on recent focus change time in order to ignore the (supurious) doubleclick on the browser window caused by a focus change
        private void titleBarPart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Example: with activation at time t, a double-click at t plus 300 ms is ignored,
            // while the same click at t plus 600 ms toggles maximize; dialogs never toggle here.
            if ((DateTime.Now - _lastActivateTime).TotalMilliseconds > 500.0 &&
                IsDialog == false)
            {
                maximizeBtn_Click(sender, e);
            }
        }

        //
        // Close window
        //
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //
        // Maximize/Restore window
        //
        private void maximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window window = this;
            if (window != null)
            {
                if (IsMaximized)
                {
                    IsMaximized = false;

                    //
                    // Restore user's saved value (if available)
                    //
                    window.MaxWidth = _userMaxWidth;
                    window.MaxHeight = _userMaxHeight;

                    // The bounds were saved by the last maximize, so the window returns to its
                    // earlier place and size; the caps are restored first, so a saved size beyond
                    // them is limited by them.
                    Rect bounds = _myRestoreBounds;
                    if (bounds != Rect.Empty)
                    {
                        //
                        // Position window based upon last known restore bounds
                        //
                        window.Width = bounds.Width;
                        window.Height = bounds.Height;
                        window.Left = bounds.X;
                        window.Top = bounds.Y;
                    }

                    // A display change while the window was maximized leaves this flag set, so the
                    // restored bounds are checked once against the new screen layout here.
                    if (_pendingEnsureFitsOnScreen)
                    {
                        this.EnsureFitsOnScreen();
                        _pendingEnsureFitsOnScreen = false;
                    }

                    if (_borderWindow != null)
                    {
                        _borderWindow.Show();
                    }
                }
                else
                {
                    // Position and size are saved before maximizing so the restore branch above
                    // can put them back.
                    Rect normalBounds = new Rect(window.Left, window.Top, window.Width, window.Height);
                    _myRestoreBounds = normalBounds;
                    IsMaximized = true;

                    //
                    // Save user's maxwidth/maxheight (if specified) and set to large value
                    //
                    _userMaxWidth = window.MaxWidth;
                    _userMaxHeight = window.MaxHeight;
                    window.MaxWidth = Int32.MaxValue;
                    window.MaxHeight = Int32.MaxValue;

                    // The handle comes from ICustomWindow when the window implements it, and
                    // otherwise from the GetHandle extension; Screen.FromHandle then picks the
                    // screen for that handle.
                    IntPtr hwnd;
                    var customWindow = window as ICustomWindow;
                    if (customWindow != null)
                    {
                        hwnd = customWindow.Handle;
                    }
                    else
                    {
                        hwnd = window.GetHandle();
                    }
                    double dx, dy;
                    window.GetScreenDPIScale(out dx, out dy);
                    // Unlike the other fit paths, this one does not give up on a bad scale. It
                    // reads the non-public static SystemParameters.Dpi by reflection and divides
                    // by 96, so 144 gives a scale of 1.5. If the property is missing, throws, or
                    // reports zero or less, the scale stays 1.
                    if (dx <= 0 || dy <= 0)
                    {
                        var pi = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                        dx = dy = 1;
                        if (pi != null)
                        {
                            try
                            {
                                int v = (int)pi.GetValue(null, null);
                                if (v > 0)
                                {
                                    dx = dy = (double)v / 96;
                                }
                            }
                            catch
                            { 
                            }
                        }
                    }
                    // The working area is in pixels, and dividing by the scale converts it to WPF
                    // units; for example, 1920 by 1040 at scale 1.5 becomes 1280 by about 693.3.
                    Screen screen = Screen.FromHandle(hwnd);
                    window.Left = screen.WorkingArea.Left / dx;
                    window.Top = screen.WorkingArea.Top / dy;
                    window.Width = screen.WorkingArea.Width / dx;
                    window.Height = screen.WorkingArea.Height / dy;
                    if (_borderWindow != null)
                    {
                        _borderWindow.Hide();
                    }
                }
            }
        }

        //
        // Minimize window
        //
        private void minimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing uses WindowState, unlike maximizing, so OnStateChanged runs both when the
            // window is minimized and when it is restored from that state.
            if (WindowState != WindowState.Minimized)
            {
                WindowState = WindowState.Minimized;
            }
        }

        //
        // Change width
        //
        private static void ChangeWidth(System.Windows.Window window, ICustomWindow customWindow, double delta, bool moveWindow)
        {
            // Switching SizeToContent to Manual keeps the dragged width from being replaced by the
            // content's size.
            window.SizeToContent = SizeToContent.Manual;
            double modifier;
            //
            // CustomWindow takes the Maximum and Minimum Width
            //
            if (customWindow != null)
            {
                // A window implementing ICustomWindow applies the change itself; its return value
                // is taken as the width change actually applied, which decides how far Left moves.
                modifier = customWindow.ChangeWidth(delta);
            }
            else
            {
                double newWidth = window.ActualWidth + delta;
                // Example: ActualWidth 800, delta 50, MinWidth 300 and MaxWidth 820 give a
                // newWidth of 820 and a modifier of 20, not 50, so a left-edge drag moves Left by
                // only 20 and the right edge stays put.
                newWidth = Math.Min(Math.Max(newWidth, window.MinWidth), window.MaxWidth);
                modifier = newWidth - window.ActualWidth;
                window.Width = newWidth;
            }

            if (moveWindow)
            {
                //
                // Left changed as well
                //
                window.Left += -modifier;
            }
        }

        //
        // Change height
        //
        private static void ChangeHeight(System.Windows.Window window, ICustomWindow customWindow, double delta, bool moveWindow)
        {
            window.SizeToContent = SizeToContent.Manual;
            double modifier;
            // CustomWindow takes the Maximum and Minimum Height
            if (customWindow != null)
            {
                modifier = customWindow.ChangeHeight(delta);
            }
            else
            {
                double newHeight = window.ActualHeight + delta;
                // This uses the same clamp as ChangeWidth: with ActualHeight 400, delta -150 and
                // MinHeight 300, newHeight is 300 and the modifier is -100, so a top-edge drag
                // moves Top down by 100 and the bottom edge stays fixed.
                newHeight = Math.Min(Math.Max(newHeight, window.MinHeight), window.MaxHeight);
                modifier = newHeight - window.ActualHeight;
                window.Height = newHeight;
            }

            if (moveWindow)
            {
                //
                // Top changed as well
                //
                window.Top += -modifier;
            }
        }

        //
        // Thumb sizing handlers
        //
        private void TopThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                // Dragging the top edge up gives a negative VerticalChange, and negating it grows
                // the height; moving Top by the applied change keeps the bottom edge still. For
                // example, a change of -10 adds 10 to Height and subtracts 10 from Top.
                ChangeHeight(window, customWindow, -e.VerticalChange, true);
            }
        }

        private void RightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                // The right and bottom grips pass the change unnegated and never move the window,
                // since the left or top edge stays where it is.
                ChangeWidth(window, customWindow, e.HorizontalChange, false);
            }
        }

        private void LeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                // The left grip mirrors the top grip horizontally: the change is negated, and Left
                // moves by the applied width change.
                ChangeWidth(window, customWindow, -e.HorizontalChange, true);
            }
        }

        private void BottomThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                ChangeHeight(window, customWindow, e.VerticalChange, false);
            }
        }

        private void TopLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                // Each corner grip combines one width change and one height change, each using the
                // sign and move flag of the edge it belongs to.
                ChangeWidth(window, customWindow, -e.HorizontalChange, true);
                ChangeHeight(window, customWindow, -e.VerticalChange, true);
            }
        }

        private void TopRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                ChangeWidth(window, customWindow, e.HorizontalChange, false);
                ChangeHeight(window, customWindow, -e.VerticalChange, true);
            }
        }

        private void BottomLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                ChangeWidth(window, customWindow, -e.HorizontalChange, true);
                ChangeHeight(window, customWindow, e.VerticalChange, false);
            }
        }

        private void BottomRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Window window = this;
            var customWindow = window as ICustomWindow;
            if ((window != null) && (IsMaximized == false))
            {
                ChangeWidth(window, customWindow, e.HorizontalChange, false);
                ChangeHeight(window, customWindow, e.VerticalChange, false);
            }
        }

        /// <summary>
        /// It is called when IsMaximized is set to a new value.
        /// </summary>
        protected virtual void OnIsMaximizedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This static callback is registered with IsMaximizedProperty and forwards to the virtual
        /// overload, so derived windows can react without registering their own metadata.
        /// </summary>
        private static void OnIsMaximizedChanged(DependencyObject d,  DependencyPropertyChangedEventArgs e)
        {
            ((CustomWindow)d).OnIsMaximizedChanged(e);
        }



        protected virtual void OnFileMenuChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                // The old menu leaves the logical tree before the new one joins it, so replacing
                // FileMenu never leaves two menus as logical children.
                RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue != null)
            {
                AddLogicalChild(e.NewValue);
            }
        }

        private static void OnFileMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomWindow)d).OnFileMenuChanged(e);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                if (FileMenu != null)
                {
                    // With a FileMenu set, the base children are copied into a list and the menu
                    // is appended, so the enumeration reports it alongside the window's content.
                    var arrayList = new ArrayList();
                    var logicalChildren = base.LogicalChildren;
                    while (logicalChildren.MoveNext())
                    {
                        arrayList.Add(logicalChildren.Current);
                    }
                    arrayList.Add(FileMenu);
                    return arrayList.GetEnumerator();
                }
                return base.LogicalChildren;
            }
        }

        protected virtual void OnStartupLocationChanged(DependencyPropertyChangedEventArgs e)
        {
            this.WindowStartupLocation = (WindowStartupLocation)e.NewValue;
        }

        private static void OnStartupLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomWindow)d).OnStartupLocationChanged(e);
        }
    }
}
