/*
 * Implements a menu entry whose header, visibility and enabled state raise PropertyChanged when
 * they change. Child entries are kept in a private list and shown to callers through a read-only
 * view.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using EVTARA.FIT.Applications.Commanding;

    public class MenuItemImpl : IMenuItem
    {
        private string _header;
        private ObservableCollection<IMenuItem> _children;
        /// <summary>
        /// Built once in the constructor from the caller's action and returned unchanged by
        /// Command.
        /// </summary>
        private CATActionCommand _command;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only when a handler is attached. The property setters make sure a value really
        /// changed before calling it.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool _isVisible = true;
        private bool _isEnabled = true;


        /// <summary>
        /// The read-only wrapper is built over the same list that AddChild fills, so Children shows
        /// later additions without being replaced.
        /// </summary>
        public MenuItemImpl(string header, Action command)
        {
            _children = new ObservableCollection<IMenuItem>();
            Children = new ReadOnlyObservableCollection<IMenuItem>(_children);

            _command = new CATActionCommand(null, null, command, null);

            _header = header;
        }

        public string Header
        {
            get { return _header; }
            set
            {
                // Setting an equal string is a no-op and raises nothing. The same pattern guards
                // IsVisible and IsEnabled.
                if (_header != value)
                {
                    _header = value;
                    NotifyPropertyChanged("Header");
                }
            }
        }

        public ICATCommand Command
        {
            get { return _command; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }


        /// <summary>
        /// Callers can observe this collection but cannot change it. AddChild is the only way to
        /// add children.
        /// </summary>
        public ReadOnlyObservableCollection<IMenuItem> Children { get; private set; }


        public void AddChild(IMenuItem item)
        {
            _children.Add(item);
        }
    }
}
