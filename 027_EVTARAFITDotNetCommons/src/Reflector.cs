using System;
using System.Reflection;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Reads members of objects by name (reflection).
    /// </summary>
    public static class Reflector
    {
        /// <summary>
        /// The value of the object's public instance property of the name; throws MissingMemberException when
        /// the object has no such property.
        /// </summary>
        public static T GetProperty<T>(this object obj, string propertyName)
        {
            PropertyInfo property = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null) throw new MissingMemberException(obj.GetType().FullName, propertyName);
            return (T)property.GetValue(obj, null);
        }
    }
}
