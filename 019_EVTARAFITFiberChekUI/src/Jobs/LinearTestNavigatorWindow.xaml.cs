/*
 * Keeps a tool window beside its shell window while a job workflow runs. The window is created
 * offscreen, placed against the parent's left side and centered vertically on load, and afterwards
 * follows each parent move by the same offset. Workflow property changes show or hide it, swap the
 * close button for a minimize button once the workflow leaves its home state, and set the title to
 * the job name; a start-over closes it. App busy status toggles an input blocker, and all these
 * subscriptions are removed when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.Workflow;
using Microsoft.Practices.Unity;
using Syncfusion.Windows.Controls.Grid;
using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
    /// <summary>
    /// Interaction logic for LinearTestNavigatorWindow.xaml
    /// </summary>
    public partial class LinearTestNavigatorWindow : CustomWindow
    {
        #region Fields
        /// <summary>
        /// Last known parent position, used to work out how far the parent moved in
        /// parent_LocationChanged.
        /// </summary>
        private double _parentTop;
        private double _parentLeft;
        private readonly ShellWindow _parent; //need to know about its parent because title bar gets its parent's icons and we need to update visibility

        private readonly IJobWorkflow _workflow;
        private readonly IMessageBoxService _msgBoxSvc;
        
        private bool _appIsActive = true;

        private Button closeBtn;
        private PreviewClickButton minimizeBtn;

        #endregion

        #region Construction

        public LinearTestNavigatorWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor used by the Unity container; the parameterless one only loads the XAML and
        /// sets up no subscriptions.
        /// </summary>
        [InjectionConstructor]
        public LinearTestNavigatorWindow(ShellWindow owner, IJobWorkflow workflow, IMessageBoxService msgBoxSvc)
        {
            this.InitializeComponent();

            _parent = owner;
            _parentTop = owner.Top;
            _parentLeft = owner.Left;
            _parent.LocationChanged += parent_LocationChanged;

            _workflow = workflow;
            _workflow.PropertyChanged += workflow_PropertyChanged;
            _workflow.StartedOver += workflow_StartedOver;


            Loaded += this_Loaded;
            Left = -5000; //position offscreen for now. Otherwise the window is briefly visible at 0, 0, when we call Show()
            Top = -5000;

            //The "problem" with this assignment is that the owner property cannot be modified after the window has been 
            //shown, so we move the set. However the -5000 position coming from this workflow being instantiated before
            // the window has shown. I'm not sure it's a requirement that the owner property be set, but nice to have.
            if (owner.IsLoaded)
            {
                Owner = owner;
            }
            else
            {
                owner.Loaded += (o, e) =>
                    {
                        Owner = owner;
                    };
            }
            
            
            WindowStartupLocation = WindowStartupLocation.Manual;

            _msgBoxSvc = msgBoxSvc;

            // subscribe to the app status to block or unblock user input
            App.Instance.PropertyChanged += appStatus_PropertyChanged;
        }

        #endregion

        /// <summary>
        /// Event to block the user's input when the job is not complete
        /// </summary>
        private void appStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                _inputBlocker.BlockAllUserInput = App.Instance.IsBusy;
            }
        }

        
        /// <summary>
        /// Called by the Unity container after construction; Show is queued on the dispatcher so it
        /// runs after the current work finishes rather than during the resolve.
        /// </summary>
        [InjectionMethod]
        public void ShowMe()
        {
            Dispatcher.BeginInvoke(new Action(Show));
        }

        #region Properties

        /// <summary>
        /// Typed view of DataContext; setting it to null in OnClosed clears the bindings.
        /// </summary>
        [AutoResolverDependency]
        public ILinearTestNavigator Model
        {
            get { return (ILinearTestNavigator)DataContext; }
            set { DataContext = value; }
        }

        #endregion
        
        #region Methods
        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ILinearTestNavigator oldDataContext = e.OldValue as ILinearTestNavigator;
            ILinearTestNavigator newDataContext = e.NewValue as ILinearTestNavigator;
        }

        /// <summary>
        /// Template parts are looked up here because they exist only once the template is applied.
        /// The close button starts collapsed, and the home-state handler is run once by hand so the
        /// buttons match the workflow's current state instead of waiting for its next change.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            closeBtn = this.FindName<Button>("PART_CloseButton");
            if (closeBtn != null)
            {
                closeBtn.Visibility = Visibility.Collapsed;
            }

            minimizeBtn = this.FindName<PreviewClickButton>("PART_minimize");
            if (minimizeBtn != null)
            {
                minimizeBtn.PreviewClick += minimizeBtn_PreviewClick;
            }

            workflow_PropertyChanged(null, new PropertyChangedEventArgs("IsInHomeState"));   

        }

        /// <summary>
        /// Showing in the taskbar just before minimizing gives the minimized window a taskbar
        /// entry; OnStateChanged removes it again once the window is restored or maximized.
        /// </summary>
        void minimizeBtn_PreviewClick(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = true;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (WindowState != WindowState.Minimized)
            {
                ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Detaches from the parent, workflow and app events so those longer-lived objects no
        /// longer reference this window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (_parent != null)
            {
                _parent.LocationChanged -= parent_LocationChanged;
            }

            if (_workflow != null)
            {
                _workflow.PropertyChanged -= workflow_PropertyChanged;
                _workflow.StartedOver -= workflow_StartedOver;
            }

            App.Instance.PropertyChanged -= appStatus_PropertyChanged;

            Model = null;
        }

        /// <summary>
        /// Runs once sizes are known. Example: parent Top 100, height 800 and window height 300
        /// give Top 100+400-150 = 350, centered; a window 1000 high gives 100+400-500 = 0, which
        /// Math.Max raises to the parent's top, 100. Left is clamped to 0 so the window is not
        /// placed past the left screen edge.
        /// </summary>
        private void this_Loaded(object sender, EventArgs e)
        {
            
            this.SetRight(_parent.Left);
            if (Left < 0) Left = 0;

            var newTop = _parent.Top + (_parent.ActualHeight / 2) - (ActualHeight / 2);
            Top = Math.Max(newTop, _parent.Top);
        }

        /// <summary>
        /// Moves this window by the parent's offset, for example parent Left going from 200 to 250
        /// adds 50 to Left, then stores the new parent position for the next move. When the parent
        /// is maximized, the window is pinned to Left 0.
        /// </summary>
        private void parent_LocationChanged(object sender, EventArgs e)
        {
            var diffLeft = _parent.Left - _parentLeft;
            var diffTop = _parent.Top - _parentTop ;
            
            Left += diffLeft;
            Top += diffTop;

            _parentLeft = _parent.Left;
            _parentTop = _parent.Top;

            bool parentMaximized = false;
            if (_parent != null)
            {
                parentMaximized = CustomWindowHelper.GetIsMaximized(_parent);
            }
            else
            {
                parentMaximized = _parent.WindowState == WindowState.Maximized;
            }

            if (parentMaximized)
            {
                Left = 0;
            }
            
        }

        /// <summary>
        /// Dispatcher.Invoke reruns this on the UI thread and blocks the caller until it is done.
        /// IsActive shows the window only while the workflow is active; leaving the home state
        /// hides the close button and shows minimize with a 6-unit right margin; once started, a
        /// job whose name was not generated becomes the title.
        /// </summary>
        private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, PropertyChangedEventArgs>(workflow_PropertyChanged), sender, e);
                return;
            }

            if(e.PropertyName == "IsActive")
            {
                if(_workflow.IsActive && _appIsActive)
                    Show();
                else
                {
                    Hide();
                }
            }


            if (e.PropertyName == "IsInHomeState" && _workflow != null && _workflow.IsInHomeState == false)
            {
                if (closeBtn != null)
                {
                    closeBtn.Hide();
                }
                if (minimizeBtn != null)
                {
                    minimizeBtn.Show();

                    minimizeBtn.Margin = new Thickness(0,0,6,0);
                }


            }

            if (e.PropertyName == "IsStarted")
            {
                if (_workflow.IsStarted && _workflow.JobInfo != null && !_workflow.JobInfo.HasGeneratedName)
                {
                    Title = _workflow.JobInfo.Name;
                }
            }
        }

        /// <summary>
        /// A workflow start-over closes the window, which in turn removes all subscriptions in
        /// OnClosed.
        /// </summary>
        private void workflow_StartedOver(object sender, EventArgs e)
        {
            Close();
        }
        #endregion
    }

}
