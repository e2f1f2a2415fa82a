using System;
using System.Windows.Threading;
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;

namespace EVTARA.FIT.FiberChek.UI
{
    #region NotificationServiceImpl
    /// <summary>
    /// Connects the base class's notification state to the UI. Busy and error messages go to a
    /// status bar resolved lazily from the Unity container. The busy flag shows or hides the
    /// application's spinner. Toasts appear in the active window's toast control for three seconds.
    /// Changes to the type codes are not acted on.
    /// </summary>
    public class NotificationServiceImpl : NotificationServiceBase
    {
        #region Private Data
        private IUnityContainer _container;
        private IFiberViewStatusBar _fiberViewStatusBar;
        #endregion Private Data

        #region Constructors
        public NotificationServiceImpl(IUnityContainer container)
            : base()
        {
            _container = container;
        }
        #endregion Constructors

        #region Protected Methods
        protected override void OnTopBusyMessageChanged()
        {
            // Resolved on first use. If the status bar cannot be resolved, the field stays null
            // and resolution is retried next time, and the current message is not shown.
            if (_fiberViewStatusBar == null)
                _fiberViewStatusBar = _container.TryResolve<IFiberViewStatusBar>();
            if (_fiberViewStatusBar != null)
                _fiberViewStatusBar.BusyMessage = TopBusyMessage;
        }
        protected override void OnTopBusyTypeCodeChanged()
        {
        }
        protected override void OnIsBusyChanged()
        {
            if (IsBusy)
                App.Instance.ShowBusySpinner();
            else
                App.Instance.HideBusySpinner();
        }
        protected override void OnTopErrorMessageChanged()
        {
            if (_fiberViewStatusBar == null)
                _fiberViewStatusBar = _container.TryResolve<IFiberViewStatusBar>();
            if (_fiberViewStatusBar != null)
                _fiberViewStatusBar.ErrorMessage = TopErrorMessage;
        }
        protected override void OnTopErrorTypeCodeChanged()
        {
        }

        /// <summary>
        /// Shows the toast's message on the active shell window's toast control for a few seconds.
        /// </summary>
        public override void PostToast(ToastNotification item)
        {
            var shell = App.Instance == null ? null : App.Instance.ActiveWindow;
            // With no active window or a null item, the toast is dropped.
            if (shell == null || item == null)
                return;
            // BeginInvoke lets PostToast be called from any thread and return before the text is
            // shown.
            shell.Dispatcher.BeginInvoke(new Action(() =>
            {
                shell.ToastControl.Text = item.Message;
                var timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (o, e) =>
                {
                    timer.Stop();
                    // The text is cleared only if it still shows this toast, so a newer toast is
                    // not wiped early. For example, toast A at 0s and toast B at 2s: A's timer at
                    // 3s leaves B in place, and B's timer clears it at 5s.
                    if (shell.ToastControl.Text == item.Message)
                        shell.ToastControl.Text = "";
                };
                timer.Start();
            }));
        }
        #endregion Protected Methods
    }
    #endregion NotificationServiceImpl
}
