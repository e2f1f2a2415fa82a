/*
 * Single-value settings leaf stored as an attribute on an element named after the leaf, e.g. <Port
 * Value="80"/>. It raises PropertyChanged only when its value changes. PropertyChangedEventArgsEx
 * carries the old and new values along with the name. Values read from XML are stored without the
 * event, because the sync writes _value and bypasses the Value setter.
 */
namespace XmlObjectMapping.TreeSettings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgsEx(string propertyName, object oldValue, object newValue) : base(propertyName) 
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
    
    public class TreeSettingsLeaf<T> : ElementAttributeAdapter<T>, INotifyPropertyChanged, ITreeSettingsNode
    {
        /// <summary>
        /// Default equality for T decides whether a set counts as a change.
        /// </summary>
        protected EqualityComparer<T> _defEQComp;
        public event PropertyChangedEventHandler PropertyChanged;
        private Dictionary<string, ITreeSettingsNode> _children;

        /// <summary>
        /// handler stays subscribed for the leaf's lifetime. Name is both the element name and the
        /// property name in events.
        /// </summary>
        public TreeSettingsLeaf(string name, PropertyChangedEventHandler handler) : base(name) 
        {
            this._defEQComp = EqualityComparer<T>.Default;
            this.Name = name;
            this.PropertyChanged += handler;
            this._children = new Dictionary<string, ITreeSettingsNode>();
        }

        public TreeSettingsLeaf(string name, PropertyChangedEventHandler handler, string initValueStr)
            : this(name, handler)
        {
            // Set through base.Value, so the initial value raises no event. The string is parsed
            // with the invariant culture.
            base.Value = (T)this._typeConverter.ConvertFromInvariantString(initValueStr);
        }

        public string Name { get; protected set; }

        /// <summary>
        /// Only the setter is overridden; reads use the inherited getter.
        /// </summary>
        public override T Value
        {
            set
            {
                // Equal values are ignored. Setting 80 over 80 raises nothing, while setting 81
                // raises an event with old 80 and new 81.
                if (!this._defEQComp.Equals(this.Value, value))
                {
                    // Captured before the store so the event can report it. Value types are boxed
                    // here.
                    object oldValue = this.Value;
                    base.Value = value;

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgsEx(this.Name, oldValue, value));
                    }
                }
            }
        }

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
            // Goes through the Value setter, so copying a different value raises PropertyChanged
            // on this leaf.
            this.Value = (other as TreeSettingsLeaf<T>).Value;
        }

        ITreeSettingsNode ITreeSettingsNode.Clone()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
