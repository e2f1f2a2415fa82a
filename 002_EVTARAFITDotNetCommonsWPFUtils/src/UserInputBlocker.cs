/*
 * Holds off user input to one window between BlockAllUserInput and Dispose by marking its preview
 * mouse, wheel, key and text events handled before they reach its elements. The _blocking flag
 * keeps the handlers from being attached twice and makes repeated Dispose calls harmless.
 */
using System;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils.UI
{
    /// <summary>
    /// Blocks mouse and keyboard input to a window (e.g. during a firmware update) until disposed.
    /// </summary>
    public class UserInputBlocker : IDisposable
    {
        private readonly Window _window;
        private bool _blocking;

        public UserInputBlocker(Window window)
        {
            _window = window;
        }

        public void BlockAllUserInput()
        {
            // A null window makes blocking do nothing, and a second call while blocking adds
            // nothing.
            if (_window == null || _blocking) return;
            _blocking = true;
            _window.PreviewMouseDown += Swallow;
            _window.PreviewMouseUp += Swallow;
            _window.PreviewMouseWheel += Swallow;
            _window.PreviewKeyDown += Swallow;
            _window.PreviewTextInput += Swallow;
        }

        private static void Swallow(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public void Dispose()
        {
            if (!_blocking) return;
            _blocking = false;
            _window.PreviewMouseDown -= Swallow;
            _window.PreviewMouseUp -= Swallow;
            _window.PreviewMouseWheel -= Swallow;
            _window.PreviewKeyDown -= Swallow;
            _window.PreviewTextInput -= Swallow;
        }
    }
}
