/*
 * Presents the import area as a tab. It places a tab button in the "ModuleViewSelectors" region
 * and fills "ImportTabContent" with the view the resolver returns for the manager's selected
 * workflow. It swaps that view each time the manager reports a new SelectedWorkflow. A
 * PropertyEvaluator recomputes the ShouldRefresh observable from IsSelected and the workflow's
 * NeedsRefresh flag; when that turns true, NotifyPropertyChanged queues Refresh on the dispatcher,
 * which runs the workflow's refresh under a busy indicator. Only the injecting constructor sets
 * any of this up; the parameterless one just loads the XAML and takes a thread marshaller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Regions;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons.Threading;
using Microsoft.Practices.Prism;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    /// <summary>
    /// Interaction logic for ImportView.xaml
    /// </summary>
    public partial class ImportView : UserControl, ITabView, INotifyPropertyChanged
    {
        /// <summary>
        /// Tab button shown in the selector region; its PreviewClick is forwarded through
        /// PreviewSelected, and its visibility follows IsHidden.
        /// </summary>
        TabButton _myTabButton;
        /// <summary>
        /// Backs IsSelected and is read by the refresh evaluator, so a refresh can be requested
        /// only while the tab is selected.
        /// </summary>
        bool _isSelected = false;

        IImportWorkflowManager _workflowMgr;
        IAutoResolver _viewResolver;
        IRegionManager _regionMgr;
        IThreadMarshaller _threadingService;
        INotificationService _noteSvc;
        /// <summary>
        /// Holds the computed refresh flag; its changes reach NotifyPropertyChanged under the name
        /// "ShouldRefresh", which is what schedules a refresh.
        /// </summary>
        ObservableProperty<bool> _shouldRefresh;

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Raised when a property changes value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method evaluates will raise the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed value.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // The name test below runs before _shouldRefresh is read, so other notifications never
            // touch it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            // Special case to handle refresh logic.
            if (propertyName == "ShouldRefresh" && _shouldRefresh.Value)
            {
                // Reached only when the flag has just become true; a change back to false
                // schedules nothing.
                OnShouldRefresh();
            }

        }
        #endregion

        #region ctors
        public ImportView()
            : base()
        {
            ReferenceCounter.AddReference(this);
            InitializeComponent();

            _threadingService = ThreadMarshallerService.GetThreadMarshaller();
        }
        public ImportView(IImportWorkflowManager workflowMgr,
            IRegionManager regionMgr,
            IAutoResolver viewResolver,
            IEventScope eventScope,
            INotificationService noteSvc)
            : base()
        {
            ReferenceCounter.AddReference(this);
            // Attaches the region manager to this control so regions declared in its visual tree
            // resolve against it.
            RegionManager.SetRegionManager(this, regionMgr);

            _threadingService = ThreadMarshallerService.GetThreadMarshaller();

            InitializeComponent();

            // The tab button gets its localized label, and its owner and target region
            // ("ModuleViews") point back to this view before it is added to the selector region.
            _myTabButton = new TabButton();
            FTreeProps.SetNodeName(_myTabButton.button, "ImportTabBtn");
            _myTabButton.ButtonContent = "Import".Localize();
            _myTabButton.Owner = this;
            _myTabButton.OwnersRegionManager = regionMgr;
            _myTabButton.OwnersRegionName = "ModuleViews";
            _myTabButton.SortIndex = 2;
            regionMgr.TryAddToRegion("ModuleViewSelectors", _myTabButton);

            // _regionMgr, _viewResolver and _workflowMgr must all be assigned before the
            // OnWorkflowChanged call below, which uses all three.
            _regionMgr = regionMgr;
            _myTabButton.PreviewClick += tabButton_PreviewClick;

            _viewResolver = viewResolver;
            _workflowMgr = workflowMgr;

            // A manager that does not implement INotifyPropertyChanged is not followed: the
            // content is then set once below and never swapped.
            INotifyPropertyChanged inpc = _workflowMgr as INotifyPropertyChanged;
            if (inpc != null)
            {
                inpc.AddPropertyChangedHandler(workflowMgr_WorkflowChanged, "SelectedWorkflow");
            }

            // Loads the content view for whatever workflow is already selected at construction
            // time.
            OnWorkflowChanged();

            // Relabels the tab button whenever the application language changes.
            eventScope.Root.GetEvent<CultureInfo>(EventIDs.Application.LanguageChanged).AddHandler(OnLanguageChanged);

            _noteSvc = noteSvc;

            _shouldRefresh = new ObservableProperty<bool>(this, "ShouldRefresh", NotifyPropertyChanged);

            // Recomputed when IsSelected or the selected workflow's NeedsRefresh changes: a
            // selected tab whose workflow has NeedsRefresh true gives true; a null workflow or an
            // unselected tab gives false.
            PropertyEvaluator<bool> eval = new PropertyEvaluator<bool>(_shouldRefresh, "Value");
            eval.EvaluateFunction = () =>
            {
                if (_isSelected && Model.SelectedWorkflow != null && Model.SelectedWorkflow.NeedsRefresh)
                {
                    return true;
                }
                return false;
            };
            eval.AddPropertyTrigger(this, "IsSelected");
            eval.AddPropertyTrigger(this, "Model.SelectedWorkflow.NeedsRefresh");
            KeepAliveRefs.Add(this, eval);
        }
        #endregion ctors

        void tabButton_PreviewClick(object sender, CancelEventArgs e)
        {
            if (PreviewSelected != null)
            {
                // Handlers get a fresh args object; its Cancel is copied back to veto the click,
                // and with no subscribers the click goes ahead unchanged.
                CancelEventArgs args = new CancelEventArgs();
                PreviewSelected(this, args);
                e.Cancel = args.Cancel;
            }
        }

        #region ITabView implementation
        public event CancelEventHandler PreviewSelected;
        #endregion


        public IImportWorkflowManager Model
        {
            get
            {
                return _workflowMgr;
            }
        }

        void workflowMgr_WorkflowChanged(object sender, PropertyChangedEventArgs e)
        {
            OnWorkflowChanged();
        }

        // this method will dynamically change the content of the import tab,
        // to match the selected workflow
        private void OnWorkflowChanged()
        {
            // The resolver returns candidate views through this callback; only the first is
            // activated in the content region, and an empty result leaves the current content in
            // place.
            Action<IEnumerable<object>> handler =
                delegate (IEnumerable<object> e)
                {
                    object view = e.FirstOrDefault();
                    if (view != null)
                    {
                        _regionMgr.TryActivateAndAddToRegion("ImportTabContent", view);
                    }
                };

            _viewResolver.ResolveForCallback(_workflowMgr.SelectedWorkflow, handler);
        }

        void OnLanguageChanged(CATEventArgs<CultureInfo> obj)
        {
            _myTabButton.ButtonContent = "Import".Localize();
        }

        /// <summary>
        /// Schedules the refresh,
        /// does its best to ensure it happens within the UI threads' context.
        /// </summary>
        private void OnShouldRefresh()
        {
            // BeginInvoke returns at once, so the notification that triggered this is not blocked;
            // Background priority makes Refresh wait for the dispatcher's pending higher-priority
            // work.
            this.Dispatcher.BeginInvoke(new Action(Refresh), System.Windows.Threading.DispatcherPriority.Background);
        }

        private bool _isHidden = false;
        /// <summary>
        /// Hides or shows the view and its tab button together; assigning the current value does
        /// nothing.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    if (_isHidden)
                    {
                        Visibility = Visibility.Collapsed;
                        _myTabButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Visibility = Visibility.Visible;
                        _myTabButton.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        #region IHolderView Members
        /// <summary>
        /// Fixed at 490 by 290 whatever the content.
        /// </summary>
        public Size MinimumSize
        {
            get
            {
                return new Size(490, 290);
            }
        }

        public Size ActualSize
        {
            get
            {
                return new Size(ActualWidth, ActualHeight);
            }
        }
        #endregion
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // This notification is what makes the evaluator recompute ShouldRefresh; an
                    // unchanged value raises nothing.
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher and does nothing when no workflow is selected.
        /// </summary>
        private void Refresh()
        {
            IImportWorkflow workflow = Model.SelectedWorkflow;
            if (workflow != null)
            {

                // Instead of simply calling Refresh here, wrap it with a busy indicator.
                BusyItem item = _noteSvc.PostBusyItem("ImportView.Refresh", null);
                // The busy item stays posted from before this call until RunAndWait returns.
                PseudoWaitHandle.RunAndWait(workflow.Refresh);
                item.Dismiss();
            }
        }

    }
}
