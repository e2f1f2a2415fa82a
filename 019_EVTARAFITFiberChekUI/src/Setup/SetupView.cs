/*
 * Shows a setup group as a list of child groups beside a page area, and handles selection,
 * validation and cleanup between them. Setting the DataContext to an ISetupGroup orders its
 * children, publishes them as OrderedSetupGroups and subscribes to the model's selection and close
 * events. A click on a list item is intercepted, checked against the current page's errors and any
 * password, and turned into a model command. The model's SelectedChild change then selects the
 * list item, which resolves a view for the group, shows it and loads the group in the background.
 * Subclasses supply the order and react to selection through virtual hooks, and closing the root
 * group tears the view down once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using System.Windows.Input;
using EVTARA.FIT.Applications.Setup;
using System.Windows.Markup;
using System.Windows.Threading;
using EVTARA.FIT.Applications.Utils;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class SetupView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates page views for the selected item's type; its instances are cleared and the
        /// reference dropped in OnFinalClose.
        /// </summary>
        private IAutoResolver _viewResolver;
        /// <summary>
        /// The group being shown; it is assigned only after the DataContext handler has ordered its
        /// children and subscribed to it.
        /// </summary>
        protected ISetupGroup _model;
        /// <summary>
        /// Backing field for SelectedGroup; changes to it drive OnSelectedGroupChanged.
        /// </summary>
        private ISetupGroup _selectedGroup;
        private bool _disposed;
        public event PropertyChangedEventHandler PropertyChanged;

        #region constructor

        public SetupView(IAutoResolver viewResolver)
        {
            ReferenceCounter.AddReference(this);
            _viewResolver = viewResolver;
            InitializeComponent();
            // The model is wired up on DataContext changes, so assigning Model, or inheriting a
            // DataContext, is what connects the view.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this_DataContextChanged);
            _scrollViewer.PanningMode = PanningMode.Both;
        }
        #endregion

        #region setup group handling

        void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Values that are not an ISetupGroup, including null, are ignored.
            ISetupGroup model = e.NewValue as ISetupGroup;

            if (model != null)
            {
                LocalizedString[] setupOrder = GetSetupOrder();

                if (setupOrder != null)
                {
                    // Keyed by Name; two children with equal names make ToDictionary throw.
                    IDictionary<LocalizedString, ISetupGroup> names = model.Children.ToDictionary(s => s.Name);

                    List<ISetupGroup> orderedChildren = new List<ISetupGroup>();

                    // Example: the order {Language, View} with children View, Wi-Fi and Language
                    // yields Language, View, then Wi-Fi; order entries with no matching child are
                    // skipped.
                    for (int i = 0; i < setupOrder.Length; i++)
                    {
                        if (names.ContainsKey(setupOrder[i]))
                        {
                            orderedChildren.Add(names[setupOrder[i]]);
                            // Removing each matched name leaves only unlisted children for the
                            // append below, so no child appears twice.
                            names.Remove(setupOrder[i]);
                        }
                    }

                    // Leftover children follow the dictionary's enumeration order, not necessarily
                    // their original order.
                    orderedChildren.AddRange(names.Values);

                    OrderedSetupGroups = orderedChildren.AsReadOnly();
                }
                else
                {
                    OrderedSetupGroups = model.Children;
                }

                // Raised by hand because OrderedSetupGroups is an auto-property with no
                // notification of its own.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("OrderedSetupGroups"));
                }

                // These subscriptions feed model-driven selection back into the list and let a
                // root close trigger cleanup.
                model.FinalClosed.EventRaised += model_FinalClosed;
                (model as INotifyPropertyChanged).AddPropertyChangedHandler(model_SelectedChildChanged, "SelectedChild");
                _model = model;
            }
        }

        void model_SelectedChildChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the model's selection into the list; the resulting ListBoxItem.Selected
            // event is what shows and loads the page.
            _listBox.SelectedItem = _model.SelectedChild;
        }

        void model_FinalClosed(CATEventArgs<SetupCloseEventArgs> obj)
        {
            // Only a close whose source has no parent, meaning the root group, tears the view
            // down.
            if (obj.Arg.Source.Parent == null)
            {
                OnFinalClose();
            }
        }

        public ISetupGroup Model
        {
            // The cast throws InvalidCastException if the DataContext holds a non-null value of
            // another type.
            get { return (ISetupGroup)this.DataContext; }
            set { this.DataContext = value; }
        }

        public ReadOnlyCollection<ISetupGroup> OrderedSetupGroups { get; private set; }

        protected virtual LocalizedString[] GetSetupOrder()
        {
            return null;
        }

        protected void TrySetSelectedGroup(string name)
        {
            if (Model == null)
            {
                return;
            }

            // SingleOrDefault gives null when no child's Name.Key matches and throws when several
            // match; a null result is still passed on.
            ISetupGroup group = Model.Children.SingleOrDefault(g => g.Name.Key == name);

            TrySetSelectedGroup(group);
        }

        protected void TrySetSelectedGroup(ISetupGroup group)
        {
            // Goes through the model command rather than the list, so this selection follows the
            // same path as a click.
            Model.SetSelectedChild.Execute(group);
        }

        protected ISetupGroup SelectedGroup
        {
            get { return _selectedGroup; }
            private set 
            {
                // Reference comparison; assigning the same group again does not call the hook.
                if (_selectedGroup != value)
                {
                    _selectedGroup = value;

                    OnSelectedGroupChanged();
                }
            }
        }

        protected virtual void OnSelectedGroupChanged()
        {
        }

        #endregion

        #region navigation handling

        private void listBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = e.OriginalSource as ListBoxItem;

            if (item != null && item.DataContext != null)
            {
                object selected = item.DataContext;

                // The resolver must yield at most one UIElement for the type; if it yields none,
                // the page area is left empty.
                UIElement element = _viewResolver.ResolveFor(selected.GetType()).OfType<UIElement>().SingleOrDefault();

                FrameworkElement fe = element as FrameworkElement;

                if (fe != null)
                {
                    fe.DataContext = selected;
                }

                _setupPageContainer.Child = element;

                // Non-group data sets SelectedGroup to null, which also fires
                // OnSelectedGroupChanged if a group was selected before.
                SelectedGroup = selected as ISetupGroup;

                if (SelectedGroup != null && !SelectedGroup.IsLoaded)
                {
                    // Loading is queued at Background priority so the new page can render first.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Reads SelectedGroup when the callback runs, so it loads whatever is
                        // selected at that moment, or nothing once OnFinalClose has cleared it.
                        if (SelectedGroup != null)
                        {
                            SelectedGroup.Load();
                        }
                    }), DispatcherPriority.Background);
                }
            }
        }

        private void listBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the press stops the ListBox from selecting on its own; selection changes
            // only through SetSelectedChild.
            e.Handled = true;
            
            // Clicks are ignored while the current page is still loading.
            if (Model.SelectedChild != null && Model.SelectedChild.IsLoading)
            {
                return;
            }

            ListBoxItem item = sender as ListBoxItem;

            if (item != null)
            {
                IDataErrorInfo error = Model.SelectedChild as IDataErrorInfo;

                // Navigation stops while the current page reports an error: the message is shown
                // and focus moves to the matching control.
                if (error != null && !string.IsNullOrEmpty(error.Error))
                {
                    ((IMessageBoxService)System.Windows.Application.Current).Show(error.Error, "", MessageBoxResponse.Ok, MessageBoxType.Warning);

                    UIElement element = FindElementInError(error.Error);

                    if (element != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            element.Focus();
                        }), DispatcherPriority.Background);
                    }
                }
                else
                {
                    ISetupGroup group = item.DataContext as ISetupGroup;

                    if (group != null)
                    {
                        if (group.IsPasswordProtected)
                        {
                            // Select the page only once its password has been verified.
                            CheckPasswordProtection(item, e);
                            e.Handled = true;
                        }
                        else
                        {
                            // Proceed to the page the user clicked.
                            Model.SetSelectedChild.Execute(group);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the last control among VisualChildren whose validation errors include a message
        /// equal to the given text; returns null if none matches or no page is shown.
        /// </summary>
        private UIElement FindElementInError(string error)
        {
            if (_setupPageContainer.Child != null)
            {
                return _setupPageContainer.Child.VisualChildren()
                    .OfType<Control>()
                    .Where(c => c != null)
                    .LastOrDefault(c => Validation.GetErrors(c).FirstOrDefault(er => er.ErrorContent.TryToString() == error) != null);
            }

            return null;
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking this preview event handled keeps the button from receiving the press, so an
            // invalid page blocks the button's action.
            ValidateCurrentPage(e);
        }

        private void ValidateCurrentPage(RoutedEventArgs e)
        {
            FrameworkElement fe = _setupPageContainer.Child as FrameworkElement;

            if (fe != null)
            {
                IDataErrorInfo error;

                // First check for data validation errors
                if (((error = fe.DataContext as IDataErrorInfo) != null) && !String.IsNullOrEmpty(error.Error))
                {
                    // IDataErrorInfo errors take precedence; IValidateInputs is consulted only
                    // when the page has none.
                    e.Handled = true;

                    ((IMessageBoxService)System.Windows.Application.Current).Show(error.Error, "", MessageBoxResponse.Ok, MessageBoxType.Warning);

                    UIElement element = FindElementInError(error.Error);

                    if (element != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            element.Focus();
                        }), DispatcherPriority.Background);
                    }
                }
                else
                {
                    IValidateInputs validator = fe.DataContext as IValidateInputs;

                    if (validator != null)
                    {
                        // A false result from ValidateInputs blocks the press.
                        e.Handled = !validator.ValidateInputs();
                    }
                }
            }
        }

        private void CheckPasswordProtection(FrameworkElement fe, RoutedEventArgs e)
        {
            if (fe != null)
            {
                ISetupGroup group = fe.DataContext as ISetupGroup;

                if (group != null && group.IsPasswordProtected)
                {
                    // DoPasswordVerify decides: on failure the event stays handled and the
                    // selection is unchanged.
                    e.Handled = !group.DoPasswordVerify();

                    if (!e.Handled)
                    {
                        // On success the selection is made later through TrySetSelectedGroup,
                        // queued on the dispatcher at Background priority.
                        Dispatcher.BeginInvoke(new Action<ISetupGroup>(TrySetSelectedGroup), DispatcherPriority.Background, group);
                    }
                }
            }
        }

        #endregion

        #region cleanup
        protected virtual void OnFinalClose()
        {
            // This guard makes repeated root-close events run the teardown only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Drops the shown page and the resolver's created instances before the resolver
            // reference is discarded.
            _setupPageContainer.Child = null;
            _viewResolver.ClearResolvedInstances();
            _viewResolver = null;
            OrderedSetupGroups = null;
            SelectedGroup = null;
            // Removes every PropertyChanged subscriber.
            PropertyChanged = null;
            // ItemsSource is unset before Items.Clear, because WPF rejects changes to Items while
            // an ItemsSource is in use.
            _listBox.ItemsSource = null;
            _listBox.Items.Clear();
            this.DataContext = null;

            _model = null;
        }
        #endregion
    }

    /// <summary>
    /// Replaces ASCII hyphens in strings and LocalizedStrings with non-breaking hyphens so wrapped
    /// text does not split there; other values pass through unchanged. It works one way only, and
    /// ConvertBack throws.
    /// </summary>
    internal class NonBreakingHyphenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value is string || value is LocalizedString)
                {
                    return value.ToString().Replace('-', '‑');
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
