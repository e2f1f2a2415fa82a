/*
 * Holds a window's selected tab as an observable property and republishes each change twice: as
 * PropertyChanged and as a SelectedTabChanged event in the event scope. NotifyPropertyChanged is
 * passed to the ObservableProperty as its change callback. Writing SelectedTab goes through that
 * property, and the callback first raises PropertyChanged and then the scoped event carrying the
 * tab.
 */
using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application
{
    public class TabsViewModel : ITabsViewModel, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            // This string must match the name given to the ObservableProperty in the constructor;
            // otherwise SelectedTabChanged is never raised.
            if (propertyName == "SelectedTab")
                OnSelectedTabChanged();
        }

        #endregion

        #region Data Members

        private ObservableProperty<TabView> _selectedTabProp;
        private IRaisableEvent<TabView> _selectedTabChangedEvent;

        #endregion

        #region Constructor
        public TabsViewModel(IEventScope eventScope, ILoggerFactory loggerFactory)
        {
            ILogger logger = loggerFactory.CreateLogger("TabsViewModel.ObservableProperty");
            // Starts at TabView.None under the name "SelectedTab", which is the name
            // NotifyPropertyChanged checks for.
            _selectedTabProp = new ObservableProperty<TabView>(this, "SelectedTab", NotifyPropertyChanged, logger, TabView.None);
            // Registered under the ITabsViewModel type and the Window.SelectedTabChanged ID, so
            // subscribers to that event in the scope receive tab changes.
            _selectedTabChangedEvent = eventScope.Register<TabView>(typeof(ITabsViewModel), EventIDs.Window.SelectedTabChanged);
        }

        #endregion

        void OnSelectedTabChanged()
        {
            // Reads SelectedTab again at notification time, so the event carries the value stored
            // at that moment.
            _selectedTabChangedEvent.RaiseEvent(new CATEventArgs<TabView>(this.SelectedTab));
        }

        #region ITabsViewModel Members

        public TabView SelectedTab 
        {
            get
            {
                return _selectedTabProp.Value;
            }

            set
            {
                _selectedTabProp.Value = value;
            }
        }

        /// <summary>
        /// Returns the registered event typed only as IEvent, the subscribe-side interface.
        /// </summary>
        public IEvent<TabView> SelectedTabChanged
        {
            get
            {
                return _selectedTabChangedEvent;
            }
        }

        #endregion
    }
}
