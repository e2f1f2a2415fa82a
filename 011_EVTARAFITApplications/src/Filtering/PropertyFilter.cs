using System;
using System.Reflection;

namespace EVTARA.FIT.Applications.Filtering
{
    public class PropertyFilter : IFilter
    {
        #region Fields

        protected EventHandler _needsRefreshEvent;

        #endregion

        #region IFilter Implementation

        public event EventHandler NeedsRefresh
        {
            add { _needsRefreshEvent += value; }
            remove { _needsRefreshEvent -= value; }
        }

        #endregion

        /// <summary>
        /// Property and Value are fixed at construction, and this class never raises NeedsRefresh
        /// itself.
        /// </summary>
        public PropertyFilter(string property, object value)
        {
            Property = property;
            Value = value;
        }

        /// <summary>
        /// The name of the property to perform the comparison with.
        /// </summary>
        public string Property
        {
            get;
            private set;
        }

        /// <summary>
        /// The value to compare the property value with.
        /// </summary>
        public object Value
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines if the public property given in the Property name has a value matching the Value property.
        /// </summary>
        public virtual bool Passes(object obj)
        {
            bool result = false;
            if (obj != null)
            {
                PropertyInfo pi = obj.GetType().GetProperty(this.Property);
                if (pi != null)
                {
                    try
                    {
                        result = object.Equals(pi.GetValue(obj, null), this.Value);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("PropertyFilter caught an exception:");
                        Console.WriteLine(e);
                    }
                }
            }
            return result;
        }
    }

}
