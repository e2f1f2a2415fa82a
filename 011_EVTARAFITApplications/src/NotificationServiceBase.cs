/*
 * Tracks two stacks of notifications, one for busy items and one for error notifications. Each
 * stack exposes the message and type code of its most recently posted item that has not been
 * dismissed. The base class hears each stack's change events and re-raises them under
 * service-level names such as TopBusyMessage. It then calls an abstract hook so derived services
 * can react. IsBusy is recomputed from the busy stack's count only when the busy top changes.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using EVTARA.FIT.Logging;

    public abstract class NotificationServiceBase : INotificationService
    {
        /// <summary>
        /// Static and shared by every instance. The nested stack uses it for its trace and warning
        /// messages.
        /// </summary>
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(NotificationServiceBase));

        private NotificationStack _busyStack;
        private NotificationStack _errorStack;
        private bool _isBusy;


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Subscribing here means every top change in either stack flows through the two handlers
        /// below for the lifetime of the service.
        /// </summary>
        public NotificationServiceBase()
        {
            _busyStack = new NotificationStack();
            _busyStack.PropertyChanged += busyStack_PropertyChanged;

            _errorStack = new NotificationStack();
            _errorStack.PropertyChanged += errorStack_PropertyChanged;
        }


        /// <summary>
        /// A non-blank TypeCode matters for IsBusy. When the first item lands on an empty stack,
        /// TopTypeCode changes from null, which makes the handler recompute IsBusy even if the
        /// message is null.
        /// </summary>
        public virtual void PostBusyItem(BusyItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (string.IsNullOrWhiteSpace(item.TypeCode))
            {
                throw new ArgumentException("Notification TypeCode cannot be null or white space.");
            }
            _busyStack.PostItem(item);
        }

        /// <summary>
        /// Uses the same checks as PostBusyItem. This method is not virtual, so derived services
        /// cannot intercept error posts.
        /// </summary>
        public void PostErrorNotification(ErrorNotification item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (string.IsNullOrWhiteSpace(item.TypeCode))
            {
                throw new ArgumentException("Notification TypeCode cannot be null or white space.");
            }
            _errorStack.PostItem(item);
        }

        /// <summary>
        /// The base keeps no toasts; a service that shows them overrides this.
        /// </summary>
        public virtual void PostToast(ToastNotification item)
        {
        }

        /// <summary>
        /// Clearing the stack normally resets IsBusy through the top-change events. The explicit
        /// assignment also leaves it false when clearing raised no change, for example when the
        /// stack was already empty.
        /// </summary>
        public void DismissAllBusyItems()
        {
            _busyStack.DismissAll();
            this.IsBusy = false;
        }


        /// <summary>
        /// Runs synchronously while the stack still holds its list lock, so handlers of these
        /// events run under that lock.
        /// </summary>
        private void busyStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TopMessage":
                    NotifyPropertyChanged("TopBusyMessage");
                    OnTopBusyMessageChanged();
                    // Recomputed after the re-raised event and the hook. Listeners of
                    // TopBusyMessage therefore still see the old IsBusy value.
                    IsBusy = _busyStack.Count > 0;
                    break;
                case "TopTypeCode":
                    NotifyPropertyChanged("TopBusyTypeCode");
                    OnTopBusyTypeCodeChanged();
                    IsBusy = _busyStack.Count > 0;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Error changes only re-raise and call hooks. No flag like IsBusy is derived from the
        /// error stack.
        /// </summary>
        private void errorStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TopMessage":
                    NotifyPropertyChanged("TopErrorMessage");
                    OnTopErrorMessageChanged();
                    break;
                case "TopTypeCode":
                    NotifyPropertyChanged("TopErrorTypeCode");
                    OnTopErrorTypeCodeChanged();
                    break;
                default:
                    break;
            }
        }


        public string TopBusyMessage
        {
            get
            {
                return _busyStack.TopMessage;
            }
        }

        public string TopBusyTypeCode
        {
            get
            {
                return _busyStack.TopTypeCode;
            }
        }

        /// <summary>
        /// Derived classes may set it, but the busy handler overwrites it on the next top change.
        /// Setting an equal value raises nothing.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            protected set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                    OnIsBusyChanged();
                }
            }
        }

        public string TopErrorMessage
        {
            get
            {
                return _errorStack.TopMessage;
            }
        }

        public string TopErrorTypeCode
        {
            get
            {
                return _errorStack.TopTypeCode;
            }
        }

        /// <summary>
        /// Called after the matching PropertyChanged event has been raised. They run on whatever
        /// thread posted, dismissed or changed the item.
        /// </summary>
        protected abstract void OnTopBusyMessageChanged();

        protected abstract void OnTopBusyTypeCodeChanged();

        protected abstract void OnIsBusyChanged();

        protected abstract void OnTopErrorMessageChanged();

        protected abstract void OnTopErrorTypeCodeChanged();


        #region NotificationStack class

        /// <summary>
        /// Orders notifications by posting time, with the newest last. The last item is the top.
        /// Example: post A, then B, and the top is B. Dismiss B and the top is A. Dismiss A and
        /// both top values become null.
        /// </summary>
        protected class NotificationStack : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }


            /// <summary>
            /// Locked by PostItem, DismissAll and item_Dismissed. Count and item_PropertyChanged
            /// read it without taking the lock.
            /// </summary>
            private List<Notification> _items;
            private string _topMessage;
            private string _topTypeCode;


            public NotificationStack()
            {
                _items = new List<Notification>();
            }


            /// <summary>
            /// Raises only on a real change. If two items share a message, switching between them
            /// raises no TopMessage event.
            /// </summary>
            public string TopMessage
            {
                get { return _topMessage; }
                private set
                {
                    if (_topMessage != value)
                    {
                        _topMessage = value;
                        NotifyPropertyChanged("TopMessage");
                    }
                }
            }

            public string TopTypeCode
            {
                get { return _topTypeCode; }
                private set
                {
                    if (_topTypeCode != value)
                    {
                        _topTypeCode = value;
                        NotifyPropertyChanged("TopTypeCode");
                    }
                }
            }

            public int Count
            {
                get
                {
                    return _items.Count;
                }
            }


            public void PostItem(Notification item)
            {
                lock (_items)
                {
                    // A dismissed item would never raise Dismissed again, so it would stay in the
                    // list forever. It is rejected with a warning instead.
                    if (item.IsDismissed)
                    {
                        Logger.Warn("Posted Notification is already dismissed. TypeCode = \"{0}\"", item.TypeCode);
                        return;
                    }
                    // Contains uses the item's Equals. Posting the same instance twice is ignored
                    // rather than moving it to the top.
                    if (_items.Contains(item))
                    {
                        Logger.Warn("Posted Notification is already in the list. TypeCode = \"{0}\"", item.TypeCode);
                        return;
                    }

                    Logger.Trace("NotificationService posting {0}, TypeCode = \"{1}\"", item.GetType().Name, item.TypeCode);

                    // The stack's own handlers keep the list and the top in step with the item.
                    // They are removed again when the item leaves the list.
                    item.Dismissed += item_Dismissed;
                    item.PropertyChanged += item_PropertyChanged;
                    // all new items are put on the end of the list.
                    _items.Add(item);
                    RefreshTop();
                }
            }

            /// <summary>
            /// Unsubscribing before calling Dismiss stops item_Dismissed from running for each
            /// item. Otherwise it would remove the item again and refresh the top once per item.
            /// </summary>
            public void DismissAll()
            {
                lock (_items)
                {
                    Logger.Trace("NotificationService dismissing all items");

                    // Works on a copy because the list is cleared before the items are dismissed.
                    var itemsToDismiss = _items.ToList();
                    _items.Clear();

                    foreach (var item in itemsToDismiss)
                    {
                        item.Dismissed -= item_Dismissed;
                        item.PropertyChanged -= item_PropertyChanged;
                        item.Dismiss();
                    }

                    // Raises at most one TopMessage and one TopTypeCode change, rather than one
                    // per dismissed item.
                    TopMessage = TopTypeCode = null;
                }
            }

            /// <summary>
            /// Always takes the values from the last item, whichever item caused the refresh.
            /// </summary>
            private void RefreshTop()
            {
                var top = _items.LastOrDefault();
                if (top != null)
                {
                    TopMessage = top.Message;
                    TopTypeCode = top.TypeCode;
                }
                else
                {
                    TopMessage = TopTypeCode = null;
                }
            }

            private void item_Dismissed(object sender, EventArgs e)
            {
                lock (_items)
                {
                    Logger.Trace("NotificationService dismissed {0}, TypeCode = \"{1}\"", sender.GetType().Name, ((Notification)sender).TypeCode);

                    // Remove is by equality and does nothing if the item is already gone. The top
                    // is then recomputed, so dismissing a middle item leaves the top unchanged.
                    _items.Remove((Notification)sender);
                    ((Notification)sender).Dismissed -= item_Dismissed;
                    ((Notification)sender).PropertyChanged -= item_PropertyChanged;
                    RefreshTop();
                }
            }

            /// <summary>
            /// Only Message changes matter. A change on a non-top item refreshes to the same values
            /// and raises nothing.
            /// </summary>
            private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Message")
                {
                    RefreshTop();
                }
            }
        }
        #endregion
    }
}
