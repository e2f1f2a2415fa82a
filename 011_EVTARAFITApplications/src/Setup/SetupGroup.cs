/*
 * Base node of a tree of setup groups. AddChild links each child to its parent, and each child
 * keeps its IsSelected in step with the parent's SelectedChild by watching that property.
 * Selection goes through the SetSelectedChild command, which input validation on the current child
 * or a password check on the new one can block. Closing runs three passes, children before parent:
 * a preview that any PreviewClosed subscriber can veto by marking the arguments handled, an
 * optional commit, and a final pass that raises FinalClosed and marks the groups closed. The
 * parentless root then disposes the tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Utils;

namespace EVTARA.FIT.Applications.Setup
{
    /// <summary>
    /// An abstract base implementation of ISetupGroup.  This provides the majority of the core implementation
    /// for ISetupGroup, including the commanding needed and management of a tree of SetupGroup objects.  There
    /// are a few abstracts to implement, but most members of this type can be expected to return the same results
    /// from derived types.  That is, derived types can generally be expected to follow patterns such as returning
    /// a separate set of Children gathered from the SetupGroups present in different properties.
    /// </summary>
    public abstract class SetupGroup : MarshalByRefObject, ISetupGroup, INotifyPropertyChanged, ILoadable, IDisposable
    {
        #region Fields

        protected ILogger Logger;
        protected LocalizedString _name;
        protected ISetupGroup _parent;
        protected ObservableProperty<bool> _isSelected;  // INotifyPropertyChanged backing store
        protected ObservableProperty<ISetupGroup> _selectedChild;  // INotifyPropertyChanged backing store
        protected CATActionCommand<ISetupGroup> _setSelectedChildCmd; // backing store
        /// <summary>
        /// Backing list for Children. Only AddChild adds to it, and Dispose clears it.
        /// </summary>
        protected List<ISetupGroup> _children;
        protected ObservableProperty<bool> _isPasswordProtected;  // INotifyPropertyChanged backing store
        /// <summary>
        /// Changed only through the IsClosed setter, which raises the notification.
        /// </summary>
        protected bool _isClosed;
        protected ICATCommand<bool> _closeCommand; // backing store
        /// <summary>
        /// Both close events are fetched by name from the event scope in the constructor.
        /// </summary>
        protected IRaisableEvent<SetupCloseEventArgs> _previewClosedEvent;  // backing store
        protected IRaisableEvent<SetupCloseEventArgs> _finalClosedEvent; // backing store
        protected IEventScope _eventScope;
        /// <summary>
        /// Set at the start of Dispose, so repeated or re-entrant calls return at once.
        /// </summary>
        protected bool _disposed;
        protected ObservableProperty<bool> _isLoaded;
        protected ObservableProperty<bool> _isLoading;

        #endregion // Fields

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Called during a committing close, on open children before this group itself.
        /// </summary>
        public abstract void CommitChanges();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each ObservableProperty gets this method as its change callback. Changes to
        /// SelectedChild and IsSelected therefore reach the virtual hooks after the PropertyChanged
        /// subscribers have run.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            if (propertyName == "SelectedChild")
                OnSelectedChildChanged();
            else if (propertyName == "IsSelected")
                OnIsSelectedChanged();
        }

        #endregion

        #region Constructors

        public SetupGroup(LocalizedString name, IEventScope eventSvc, ILoggerFactory loggerFactory, string previewClosedEventName, string finalClosedEventName)
        {
            // The logger is created first because the observable properties and the selection
            // command below are given it.
            Logger = loggerFactory.CreateLogger(this.GetType());

            _children = new List<ISetupGroup>();
            // A read-only view over _children, so children added later appear in it.
            Children = new ReadOnlyCollection<ISetupGroup>(_children);

            _isSelected = new ObservableProperty<bool>(this, "IsSelected", NotifyPropertyChanged, Logger, true);
            _selectedChild = new ObservableProperty<ISetupGroup>(this, "SelectedChild", NotifyPropertyChanged, Logger);
            _setSelectedChildCmd = new CATActionCommand<ISetupGroup>(this, "SetSelectedChild",
                SetSelectedChildImpl, Logger);
            _isPasswordProtected = new ObservableProperty<bool>(this, "IsPasswordProtected", NotifyPropertyChanged);
            _closeCommand = new CATActionCommand<bool>(this, "Close", CloseImpl);
            // The event scope must be able to supply both named events; eventSvc is used here
            // before it is stored.
            _previewClosedEvent = eventSvc.GetRaisableEvent<SetupCloseEventArgs>(previewClosedEventName);
            _finalClosedEvent = eventSvc.GetRaisableEvent<SetupCloseEventArgs>(finalClosedEventName);
            _name = name;
            _eventScope = eventSvc;

            _isLoaded = new ObservableProperty<bool>(this, "IsLoaded", NotifyPropertyChanged, Logger, true);
            _isLoading = new ObservableProperty<bool>(this, "IsLoading", NotifyPropertyChanged, Logger, false);
        }

        #endregion

        #region ISetupGroup Type Members

        #region Name

        public LocalizedString Name
        { get { return _name; } }

        #endregion // Name

        #region Parent / ISetupGroup Implementation

        public ISetupGroup Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Only the first parent sticks: attaching the same parent again is allowed, but a
        /// different one throws. The child subscribes to the parent's SelectedChild changes and
        /// sets IsSelected at once, so a child that is already the parent's selection when attached
        /// starts out selected.
        /// </summary>
        void ISetupGroup.AttachParent(ISetupGroup parent)
        {
            if (_parent != null && _parent != parent)
            {
                throw new InvalidOperationException("Cannot attach a different parent after one has already been attached.");
            }

            _parent = parent;
            if (_parent != null)
                _parent.AddPropertyChangedHandler(parent_SelectedChildChanged, "SelectedChild");

            if (_parent != null)
            {
                _isSelected.Value = (_parent.SelectedChild == this);
            }
        }

        private void parent_SelectedChildChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_parent != null)
            {
                _isSelected.Value = (_parent.SelectedChild == this);
            }
        }

        #endregion

        #region IsSelected

        public bool IsSelected
        {
            get { return _isSelected.Value; }
        }

        protected virtual void OnIsSelectedChanged() { }

        #endregion

        #region SelectedChild

        public ISetupGroup SelectedChild
        {
            get { return _selectedChild.Value; }
        }

        protected virtual void OnSelectedChildChanged() { }

        #endregion

        #region SetSelectedChild Command

        public ICATCommand<ISetupGroup> SetSelectedChild
        {
            get { return _setSelectedChildCmd; }
        }

        /// <summary>
        /// The checks run in order, and each can stop the change. A group that is not a child
        /// throws ArgumentException. A current child that implements IValidateInputs and fails
        /// ValidateInputs keeps the selection where it is. A password-protected target whose
        /// DoPasswordVerify fails is not selected. Null passes the first and last checks and clears
        /// the selection.
        /// </summary>
        private void SetSelectedChildImpl(ISetupGroup child)
        {
            // Selected child cannot be a value that is not in Children.
            if (child != null && !Children.Contains(child))
                throw new ArgumentException("The given object is not a child of this object.");
            if (SelectedChild != null &&
                SelectedChild is IValidateInputs &&
                !((IValidateInputs)SelectedChild).ValidateInputs())
                return;
            // Can't use invalid input to get out
            // Check to see if the child needs a password to select
            if (child != null && child.IsPasswordProtected)
            {
                if (!child.DoPasswordVerify())
                {
                    // Stay in this node
                    return;
                }
            }
            // Can't set the same non-null value twice in a row.
            _selectedChild.Value = null;
            // Writing null first turns re-selecting the current child into two changes, so
            // IsSelected watchers and OnSelectedChildChanged run again. For example, re-selecting
            // A sets A.IsSelected to false and then back to true.
            _selectedChild.Value = child;
        }

        #endregion

        #region Children

        public ReadOnlyCollection<ISetupGroup> Children
        {
            get;
            protected set;
        }

        /// <summary>
        /// Null and children already present are ignored. A group that already has another parent
        /// throws before anything changes. Otherwise the child is added to the list before
        /// AttachParent runs.
        /// </summary>
        public void AddChild(ISetupGroup setupGroup)
        {
            if (setupGroup != null && !_children.Contains(setupGroup))
            {
                if (setupGroup.Parent != null && setupGroup.Parent != this)
                    throw new ArgumentException("The given object is already a child of anther object.");
                _children.Add(setupGroup);
                setupGroup.AttachParent(this);
            }
        }

        #endregion

        #region Close

        public bool IsClosed
        {
            get { return _isClosed; }
            // Notifies only on an actual change; DoFinalClose is the only code here that sets it.
            protected set
            {
                if (_isClosed != value)
                {
                    _isClosed = value;
                    NotifyPropertyChanged("IsClosed");
                }
            }
        }

        public ICATCommand<bool> Close
        { get { return _closeCommand; } }

        /// <summary>
        /// Does nothing when the group is already closed or the preview pass is vetoed, so a vetoed
        /// close commits nothing. With commitChanges true, open children commit before this group,
        /// and closed children are skipped. The final pass then runs with the same flag.
        /// </summary>
        protected virtual void CloseImpl(bool commitChanges)
        {
            Logger.Debug("Close, commit changes = " + commitChanges);
            if (IsClosed)
                return;
            if (!DoPreviewClose(commitChanges))
                return;
            // Commit the changes that need to be committed.
            if (commitChanges)
            {
                foreach (var child in _children)
                {
                    if (!child.IsClosed)
                        child.CommitChanges();
                }
                this.CommitChanges();
            }

            DoFinalClose(commitChanges);
        }

        /// <summary>
        /// Runs depth first, children before this group, and skips closed children. The first child
        /// that vetoes stops the pass, so later children and this group's PreviewClosed are never
        /// raised; with children A and B, a veto from A means B is never asked. Returns false when
        /// a subscriber sets Handled.
        /// </summary>
        public bool DoPreviewClose(bool commitChanges)
        {
            foreach (var child in _children)
            {
                if (!child.IsClosed && !child.DoPreviewClose(commitChanges))
                    return false;
            }

            var args = new CATEventArgs<SetupCloseEventArgs>(this, new SetupCloseEventArgs(this, commitChanges));
            _previewClosedEvent.RaiseEvent(args);
            return !args.Handled;
        }

        public IEvent<SetupCloseEventArgs> PreviewClosed
        {
            get { return _previewClosedEvent; }
        }

        /// <summary>
        /// Open children finish first, so their FinalClosed fires before this group's, and IsClosed
        /// is set only after the event has been raised.
        /// </summary>
        public virtual void DoFinalClose(bool changesCommitted)
        {
            foreach (var child in _children)
            {
                if (!child.IsClosed)
                    child.DoFinalClose(changesCommitted);
            }

            var args = new CATEventArgs<SetupCloseEventArgs>(this, new SetupCloseEventArgs(this, changesCommitted));
            _finalClosedEvent.RaiseEvent(args);
            IsClosed = true;

            // If we don't have a parent, then we must be the root node of a setup tree.
            // At this stage, we should dispose of the setup structure, because we're
            // done with it.
            if (_parent == null)
                Dispose();
        }

        public IEvent<SetupCloseEventArgs> FinalClosed
        {
            get { return _finalClosedEvent; }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Marks the group disposed, runs the derived DoDispose hook, disposes the children
            // that implement IDisposable, then drops the parent link and the child list.
            if (_disposed) return;

            _disposed = true;
            DoDispose();

            foreach (var child in _children.OfType<IDisposable>())
                child.Dispose();

            _parent = null;
            _children.Clear();
        }

        protected virtual void DoDispose() { }

        #endregion

        #region Password Protection

        public bool IsPasswordProtected
        { get { return _isPasswordProtected.Value; } }

        /// <summary>
        /// Accepts by default. SetSelectedChildImpl calls it on the target child only when that
        /// child's IsPasswordProtected is true.
        /// </summary>
        public virtual bool DoPasswordVerify()
        {
            return true;
        }

        #endregion // Password Protection

        #region Loading

        public bool IsLoaded
        {
            get { return _isLoaded.Value; }
            protected set
            {
                _isLoaded.Value = value;
            }
        }

        public bool IsLoading
        {
            get { return _isLoading.Value; }
            protected set
            {
                _isLoading.Value = value;
            }
        }

        /// <summary>
        /// Does nothing by default; derived types can report progress through the protected
        /// IsLoaded and IsLoading setters.
        /// </summary>
        public virtual void Load() { }

        #endregion

        #endregion
    }
}
