/*
 * Read-only settings leaf: a ReadOnlyCollectionAdapter named after the leaf. Callers get only a
 * read-only view, so items come from XML loads or AddValueAsXml. Its child map starts empty, and
 * CopyFrom and Clone throw NotSupportedException.
 */
namespace XmlObjectMapping.TreeSettings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class TreeSettingsReadOnlyCollectionLeaf<T> : ReadOnlyCollectionAdapter<T>, INotifyPropertyChanged, ITreeSettingsNode
    {
        protected EqualityComparer<T> _defEQComp;
        public event PropertyChangedEventHandler PropertyChanged;
        private Dictionary<string, ITreeSettingsNode> _children;

        public TreeSettingsReadOnlyCollectionLeaf(string name)
            : base(name)
        {
            this._defEQComp = EqualityComparer<T>.Default;
            this.Name = name;
            this._children = new Dictionary<string, ITreeSettingsNode>();
            this._value = this._list;
        }

        public string Name { get; protected set; }

        #region ITreeSettingsNode Members

        IDictionary<string, ITreeSettingsNode> ITreeSettingsNode.Children
        {
            get { return this._children; }
        }

        void ITreeSettingsNode.CopyFrom(ITreeSettingsNode other)
        {
            throw new NotSupportedException();
        }

        ITreeSettingsNode ITreeSettingsNode.Clone()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
