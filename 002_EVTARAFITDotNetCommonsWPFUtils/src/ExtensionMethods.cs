using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// WPF helpers: visual tree walks, bindings in code, window placement and dispatcher timing.
    /// </summary>
    public static class ExtensionMethods
    {
        #region Visual tree

        /// <summary>The direct visual children.</summary>
        public static IEnumerable<DependencyObject> VisualChildren(this DependencyObject element)
        {
            if (element == null || !(element is Visual || element is System.Windows.Media.Media3D.Visual3D)) yield break;
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++) yield return VisualTreeHelper.GetChild(element, i);
        }

        /// <summary>The visual parents, nearest first, up to the root.</summary>
        public static IEnumerable<DependencyObject> VisualAncestors(this DependencyObject element)
        {
            DependencyObject parent = GetParent(element);
            while (parent != null)
            {
                yield return parent;
                parent = GetParent(parent);
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null) return null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D) return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>All visual descendants of type T, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            foreach (DependencyObject child in element.VisualChildren())
            {
                if (child is T) yield return (T)child;
                foreach (T descendant in child.FindVisualChildren<T>()) yield return descendant;
            }
        }

        /// <summary>The first visual descendant of type T (that matches the predicate), or null.</summary>
        public static T FindVisualChild<T>(this DependencyObject element, Func<T, bool> predicate) where T : DependencyObject
        {
            return element.FindVisualChildren<T>().FirstOrDefault(c => predicate == null || predicate(c));
        }

        public static T FindVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.FindVisualChild<T>(null);
        }

        /// <summary>The nearest visual ancestor of type T, or null.</summary>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.VisualAncestors().OfType<T>().FirstOrDefault();
        }

        /// <summary>True when the element is the given object or lies below it in the visual tree.</summary>
        public static bool IsVisualChild(this DependencyObject parent, DependencyObject element)
        {
            return element != null && (ReferenceEquals(element, parent) || element.VisualAncestors().Contains(parent));
        }

        /// <summary>The window that holds the element.</summary>
        public static Window GetParentWindow(this DependencyObject element)
        {
            return element as Window ?? Window.GetWindow(element);
        }

        #endregion

        #region Bindings

        public static BindingExpressionBase SetupBinding(this DependencyObject target, DependencyProperty property, object source, string path,
            BindingMode mode = BindingMode.OneWay, IValueConverter converter = null, object converterParameter = null)
        {
            var binding = new Binding(path) { Source = source, Mode = mode, Converter = converter, ConverterParameter = converterParameter };
            return BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>Calls the handler (sender: the object) whenever the property's value on the object changes.</summary>
        public static void AddPropertyChanged(this DependencyObject obj, DependencyProperty property, EventHandler handler)
        {
            DependencyPropertyDescriptor.FromProperty(property, obj.GetType()).AddValueChanged(obj, handler);
        }

        /// <summary>Stops calling a handler added with <see cref="AddPropertyChanged"/>.</summary>
        public static void RemovePropertyChanged(this DependencyObject obj, DependencyProperty property, EventHandler handler)
        {
            DependencyPropertyDescriptor.FromProperty(property, obj.GetType()).RemoveValueChanged(obj, handler);
        }

        #endregion

        #region Windows and elements

        public static void Hide(this UIElement element)
        {
            element.Visibility = Visibility.Collapsed;
        }

        public static void Show(this UIElement element)
        {
            element.Visibility = Visibility.Visible;
        }

        /// <summary>Shows the window at the bounds (device-independent units); activate brings it to the front.</summary>
        public static void Show(this Window window, Rect bounds, bool activate)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
            window.ShowActivated = activate;
            window.Show();
            if (activate) window.Activate();
        }

        /// <summary>
        /// Places the window at the bounds as <see cref="Show(Window, Rect, bool)"/> does and creates it, but leaves it
        /// hidden (a later Show makes it visible there).
        /// </summary>
        public static void ShowHidden(this Window window, Rect bounds, bool activate)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
            window.ShowActivated = activate;
            new WindowInteropHelper(window).EnsureHandle();
        }

        public static IntPtr GetHandle(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }

        /// <summary>Scale of device pixels per device-independent unit on the window's screen (1 at 96 dpi); 0 when unknown.</summary>
        public static void GetScreenDPIScale(this Visual visual, out double scaleX, out double scaleY)
        {
            scaleX = scaleY = 0;
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source == null || source.CompositionTarget == null) return;
            Matrix m = source.CompositionTarget.TransformToDevice;
            scaleX = m.M11;
            scaleY = m.M22;
        }

        /// <summary>Moves and shrinks the window so that it lies inside the work area of the screen it is on.</summary>
        public static void EnsureFitsOnScreen(this Window window)
        {
            Rect area = SystemParameters.WorkArea;
            IntPtr handle = window.GetHandle();
            if (handle != IntPtr.Zero)
            {
                IntPtr monitor = MonitorFromWindow(handle, 2);
                var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
                double sx, sy;
                window.GetScreenDPIScale(out sx, out sy);
                if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info) && sx > 0 && sy > 0)
                {
                    area = new Rect(info.rcWork.Left / sx, info.rcWork.Top / sy, (info.rcWork.Right - info.rcWork.Left) / sx, (info.rcWork.Bottom - info.rcWork.Top) / sy);
                }
            }
            if (window.WindowState != WindowState.Normal) return;
            if (window.ActualWidth > area.Width || window.Width > area.Width) window.Width = area.Width;
            if (window.ActualHeight > area.Height || window.Height > area.Height) window.Height = area.Height;
            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            if (window.Left + width > area.Right) window.Left = area.Right - width;
            if (window.Top + height > area.Bottom) window.Top = area.Bottom - height;
            if (window.Left < area.Left) window.Left = area.Left;
            if (window.Top < area.Top) window.Top = area.Top;
        }

        #endregion

        #region Colors and images

        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>The icon as a WPF image.</summary>
        public static ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }

        #endregion

        #region Dispatcher and automation

        /// <summary>Runs the action on the dispatcher after the delay (ms).</summary>
        public static void DelayInvoke(this Dispatcher dispatcher, Action action, int milliseconds)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        public static void DelayInvoke(this Dispatcher dispatcher, Delegate action, int milliseconds, params object[] args)
        {
            DelayInvoke(dispatcher, () => action.DynamicInvoke(args), milliseconds);
        }

        /// <summary>Toggles the button through its automation peer (WPF implements IToggleProvider explicitly).</summary>
        public static void Toggle(this ToggleButtonAutomationPeer peer)
        {
            ((IToggleProvider)peer).Toggle();
        }

        /// <summary>Expands the expander through its automation peer (WPF implements IExpandCollapseProvider explicitly).</summary>
        public static void Expand(this ExpanderAutomationPeer peer)
        {
            ((IExpandCollapseProvider)peer).Expand();
        }

        #endregion

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO { public int cbSize; public RECT rcMonitor; public RECT rcWork; public int dwFlags; }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);
    }
}
