using System.Collections.Generic;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// Defines common interface of a node in a Tree Settings Collection
    /// </summary>
    public interface ITreeSettingsNode
    {
        /// <summary>
        /// Returns the name of this node.
        /// </summary>
        string Name { get; }


        /// <summary>
        /// Exposes the children of this node as a readonly collection.
        /// </summary>
        IDictionary<string, ITreeSettingsNode> Children { get; }


        /// <summary>
        /// Clones (aka "Deep Copy") this node and any children it has recursively.
        /// </summary>
        /// <returns>
        /// A clone of this node/object.
        /// </returns>
        ITreeSettingsNode Clone();


        /// <summary>
        /// Copies the contents of <paramref name="other"/> to this node/object.
        /// </summary>
        /// <param name="other">Other treesettings node of the same type providing values to copy from.</param>
        void CopyFrom(ITreeSettingsNode other);
    }
}
