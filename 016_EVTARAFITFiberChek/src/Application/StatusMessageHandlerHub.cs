using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Utils;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// This internal class provides an implementation of the message handler interface required by the product.  It is
    /// basically a hub than passes calls on to a list of actual implementations, allowing for the product to define new
    /// implementations that will be called and assign them to he hub instance as the product's status message handler.
    /// </summary>
    internal class StatusMessageHandlerHub : IInterfaceHub<IStatusMessageHandler>, IStatusMessageHandler
    {
        /// <summary>A collection of actual implementations the hub passes calls on to.</summary>
        private WeakReferenceCollection<IStatusMessageHandler> _implementations = new WeakReferenceCollection<IStatusMessageHandler>();
        /// <summary>Used when message posted before status bar is ready to view.</summary>
        private LocalizedString _deferredPost;
        /// <summary>Used when message posted before status bar is ready to view.</summary>
        private string _deferredPostText;

        /// <summary>
        /// Passes the input parameter and call onto <see cref="IStatusMessageHandler.PostMessage"/> on all registered
        /// implementations.
        /// </summary>
        /// <param name="text">message object</param>
        public void PostMessage(LocalizedString text)
        {
            // even though we have no implementation we want to save this message  since we need to pass it
            // in any case
            if (_implementations.Count == 0)
            {
                // Only the latest message is kept while no view is attached; a later post before
                // any view exists overwrites it, and a PostText call does not clear it.
                _deferredPost = text; 
            }

            // pass call on to all the implementations
            foreach (IStatusMessageHandler impl in _implementations)
            {
                impl.PostMessage(text);
            }
        }

        /// <summary>
        /// Passes the input parameter and call onto <see cref="IStatusMessageHandler.PostText"/> on all registered
        /// implementations.
        /// </summary>
        /// <param name="text">A string containing the message text</param>
        public void PostText(string text)
        {
            // even though we have no implementation we want to save this message  since we need to pass it
            // in any case
            if (_implementations.Count == 0)
            {
                // Kept separately from the localized post, so both can be pending at once; on
                // replay the localized one wins and the text is dropped.
                _deferredPostText = text;
            }

            // pass call on to all the implementations
            foreach (IStatusMessageHandler impl in _implementations)
            {
                impl.PostText(text);
            }
        }

        /// <summary>
        /// Passes call onto <see cref="IStatusMessageHandler.ClearMessage"/> on all registered
        /// implementations.
        /// </summary>
        public void ClearMessage()
        {
            // pass call on to all the implementations
            foreach (IStatusMessageHandler impl in _implementations)
            {
                // Clearing does not reset the deferred posts, so a message posted before any view
                // exists still appears when the first one is added.
                impl.ClearMessage();
            }
        }

        /// <summary>
        /// Adds the given reference as a weak reference that will observe calls to this class and be updated with
        /// that information.
        /// </summary>
        /// <param name="impl">A reference to an implementation to be used when passing calls</param>
        public void AddImplementation(IStatusMessageHandler impl)
        {
            // protect from being added to itself
            if (!ReferenceEquals(impl, this))
            {
                // Adding the hub to itself is skipped, but the replay check below still runs, so
                // the deferred message could go back to the hub itself if the collection holds
                // exactly one other entry.
                _implementations.Add(impl);
            }

            // if this is our first implementation to be added, then process any deferred post call
            if (_implementations.Count == 1)
            {
                // deferred post with LocalizedString
                if (_deferredPost != null)
                {
                    // Replay happens only when the count becomes exactly one, so a view added when
                    // others already exist never receives an earlier message.
                    impl.PostMessage(_deferredPost);
                }
                // deferred post with text string
                else if (_deferredPostText != null)
                {
                    impl.PostText(_deferredPostText);
                }
                // clear any deferred post
                _deferredPost = null;
                // Both deferred slots are cleared after replay so the same message is never shown
                // twice.
                _deferredPostText = null;
            }
        }

        /// <summary>
        /// Removes the given reference from the collection of reference that will observe and be updated with
        /// status message events.
        /// </summary>
        /// <param name="impl">A reference to an implementation to be used when passing calls</param>
        public void RemoveImplementation(IStatusMessageHandler impl)
        {
            // Entries are held weakly, so a view that is collected without being removed simply
            // stops receiving calls.
            _implementations.Remove(impl);
        }
    }

    /// <summary>
    /// This internal class provides an implementation of the IApplicationStatus interface required by the product.  It is
    /// basically a switch than passes calls on to the actual implementation allowing us to switch the implementation out as
    /// necessary over the life of the application.
    /// </summary>
    internal class ApplicationStatusSwitch : IInterfaceSwitch<IApplicationStatus>, IApplicationStatus, INotifyPropertyChanged
    {
        /// <summary>The reference to the actual implementation that will handle the property get/set to.</summary>
        private WeakReference _implementation;

        /// <summary>Hold the IsBusy flag if we are deferring it,</summary>
        private bool _isBusy;

        /// <summary>
        /// Gets or sets whether the application is busy, keeping the value until an implementation is set.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Once the target has been collected, the getter falls back to the last value
                // stored here.
                return (Target != null) ? Target.IsBusy : _isBusy;
            }
            set
            {
                if (Target != null)
                {
                    Target.IsBusy = value;
                }
                // Stored even when a target exists, so a replacement implementation inherits the
                // current busy state.
                _isBusy = value;
            }
        }

        /// <summary>
        /// Switches the calls over to the given implementation.
        /// </summary>
        /// <param name="implementation">The implementation to pass calls on to</param>
        public void SetImplementation(IApplicationStatus implementation) 
        { 
            // The handler is detached from the old target first so it stops relaying its IsBusy
            // changes through this switch.
            if (Target != null)
            {
                ((INotifyPropertyChanged)Target).RemovePropertyChangedHandler(OnPropertyChanged, "IsBusy");
            }

            if (implementation != null)
            {
                ((INotifyPropertyChanged)implementation).AddPropertyChangedHandler(OnPropertyChanged, "IsBusy");
            }

            // Only a weak reference is kept; the caller must keep the implementation alive or the
            // switch reverts to the stored flag.
            _implementation = new WeakReference(implementation);
            if (implementation != null)
            {
                // The deferred flag is pushed into the new implementation after the handler is
                // attached, so the resulting change notification reaches listeners of this switch.
                implementation.IsBusy = _isBusy;
            }
        }


        /// <summary>Holds the actual implementation to maniuplate the property for.</summary>
        private IApplicationStatus Target
        { 
            get 
            {
                return ((_implementation != null) ? _implementation.Target : null) as IApplicationStatus; 
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // The original sender is passed on, so listeners see the implementation rather
                // than this switch as the source.
                PropertyChanged(sender, e);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    }
}
