/*
 * Static registry from a value type to the converter type that maps it to XML, shared by all
 * callers.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Collections.Generic;

    public class XOMConverters
    {
        private static Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();

        public static void Register<TType, TConverter>() 
            where TConverter : XmlObjectMapping.IXOMConverter<TType>
        {
            // A later registration for the same type replaces the earlier one.
            _registrations[typeof(TType)] = typeof(TConverter);
        }

        public static IXOMConverter<TType> Resolve<TType>()
        {
            IXOMConverter<TType> converter = null;
            if (_registrations.ContainsKey(typeof(TType)))
            {
                // Each call builds a new converter through its public parameterless constructor.
                // An unregistered type gives null.
                converter = (IXOMConverter<TType>)_registrations[typeof(TType)].GetConstructor(new Type[]{}).Invoke(null);
            }
            return converter;
        }
    }
}
