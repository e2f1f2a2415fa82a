/*
 * Stores an adapter's typed value in _value. Value is virtual so subclasses can refuse sets or
 * react to them.
 */
namespace XmlObjectMapping
{
    public abstract class XOMAdapterBase<T> : XOMObjectBase, IXOMAdapter<T>
    {
        public virtual T Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }

        protected T _value;
    }
}
