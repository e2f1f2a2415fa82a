/*
 * Event data for a changed setting: the leaf node, the path leading to it, and its old and new
 * values as plain objects, all fixed at construction.
 */
namespace XmlObjectMapping.TreeSettings
{
    using System;

    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ITreeSettingsNode leafNode, string pathToLeaf, object oldValue, object newValue)
        {
            this.LeafNode = leafNode;
            this.PathToLeaf = pathToLeaf;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public ITreeSettingsNode LeafNode { get; private set; }
        public string PathToLeaf { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
