/*
 * Dictionary-valued settings leaf: a DictionaryAdapter whose element name is the leaf name, plus
 * the tree-node members. Its child map starts empty, Clone throws NotSupportedException, and
 * CopyFrom replaces its entries with another leaf's.
 */
namespace XmlObjectMapping.TreeSettings
{
    using System;
    using System.Collections.Generic;

    public class TreeSettingsDictionaryLeaf<K, V> : DictionaryAdapter<K, V>, ITreeSettingsNode
    {
        private Dictionary<string, ITreeSettingsNode> _children;

        public TreeSettingsDictionaryLeaf(string name)
            : base(name)
        {
            this.Name = name;
            this._children = new Dictionary<string, ITreeSettingsNode>();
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

            // other must be this exact leaf type or a type derived from it. For example, passing a
            // TreeSettingsLeaf<int> throws WrongTypeException.
            if (!this.GetType().IsAssignableFrom(other.GetType()))
            {
                throw new WrongTypeException(this.GetType(), other.GetType());
            }
            // Entries go into _list directly, so the copy shares key and value objects with other.
            // The XML changes on the next UpdateXSource.
            this._list.Clear();
            foreach (KeyValuePair<K,V> value in (other as TreeSettingsDictionaryLeaf<K, V>).Collection)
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
