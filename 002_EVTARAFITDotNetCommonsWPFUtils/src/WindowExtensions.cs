using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Window placement by edges, showing with or without activation, and typed lookup of named and template parts.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>Shows the window where it is; activate brings it to the front.</summary>
        public static void Show(this Window window, bool activate)
        {
            window.ShowActivated = activate;
            window.Show();
            if (activate) window.Activate();
        }

        /// <summary>
        /// As <see cref="ExtensionMethods.EnsureFitsOnScreen(Window)"/>, but moves and shrinks the window only in the
        /// directions asked for; the other keeps its position and size.
        /// </summary>
        public static void EnsureFitsOnScreen(this Window window, bool horizontally, bool vertically)
        {
            double left = window.Left, width = window.Width, top = window.Top, height = window.Height;
            window.EnsureFitsOnScreen();
            if (!horizontally)
            {
                window.Width = width;
                window.Left = left;
            }
            if (!vertically)
            {
                window.Height = height;
                window.Top = top;
            }
        }

        /// <summary>Moves the window so that its right edge lies at right.</summary>
        public static void SetRight(this Window window, double right)
        {
            window.Left = right - (double.IsNaN(window.Width) ? window.ActualWidth : window.Width);
        }

        /// <summary>The window's bottom edge.</summary>
        public static double GetBottom(this Window window)
        {
            return window.Top + window.ActualHeight;
        }

        /// <summary>
        /// The element of that name and type: a part of the control's template, else a name in the element's own
        /// name scope; null when there is none.
        /// </summary>
        public static T FindName<T>(this FrameworkElement element, string name) where T : class
        {
            var control = element as Control;
            object found = control != null && control.Template != null ? control.Template.FindName(name, control) : null;
            return (found ?? element.FindName(name)) as T;
        }
    }
}
