/*
 * List-valued settings leaf that reports any change to its items as PropertyChanged carrying the
 * leaf name. It swaps the List<T> built by ListAdapter for an ObservableCollection<T> and forwards
 * its CollectionChanged. Edits through Collection, loads from XML and CopyFrom therefore all
 * notify.
 */
namespace XmlObjectMapping.TreeSettings
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    public class TreeSettingsListLeaf<T> : ListAdapter<T>, INotifyPropertyChanged, ITreeSettingsNode
    {
        protected EqualityComparer<T> _defEQComp;
        public event PropertyChangedEventHandler PropertyChanged;
        private Dictionary<string, ITreeSettingsNode> _children;

        public TreeSettingsListLeaf(string name, PropertyChangedEventHandler handler)
            : base(name)
        {
            this._defEQComp = EqualityComparer<T>.Default;
            this.Name = name;
            this.PropertyChanged += handler;
            this._children = new Dictionary<string, ITreeSettingsNode>();
            // Replaces the list made by the base constructor. Both _list and _value must point at
            // the new object, since loads, writes and Collection use _list while Value uses
            // _value. Collection's cast to IList<T> still holds.
            ObservableCollection<T> list = new ObservableCollection<T>();
            list.CollectionChanged += new NotifyCollectionChangedEventHandler(list_CollectionChanged);
            this._list = list;
            this._value = list;            
        }

        /// <summary>
        /// Sends plain PropertyChangedEventArgs without old or new values, one event per collection
        /// change.
        /// </summary>
        void list_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(this.Name));
            }
        }

        public string Name { get; protected set; }
        #region ITreeSettingsNode Members

        IDictionary<string, ITreeSettingsNode> ITreeSettingsNode.Children
        {
            get { return this._children; }
        }

        public void CopyFrom(ITreeSettingsNode other)
        {
            if (other == null)
            {
                throw new ArgumentNullException();
            }

            if (!this.GetType().IsAssignableFrom(other.GetType()))
            {
                throw new WrongTypeException(this.GetType(), other.GetType());
            }
            // Clear and each Add notify separately, so copying three items raises four events.
            this._list.Clear();
            foreach (T value in (other as TreeSettingsListLeaf<T>).Value)
            {
                this._list.Add(value);
            }
        }

        ITreeSettingsNode ITreeSettingsNode.Clone()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
