using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The interfaces of the type that no other interface of the type inherits (an interface type
        /// counts itself).
        /// </summary>
        public static IEnumerable<Type> GetMostDerivedInterfaces(this Type type)
        {
            var interfaces = type.GetInterfaces();
            if (type.IsInterface) interfaces = interfaces.Concat(new[] { type }).ToArray();
            return interfaces.Where(i => !interfaces.Any(other => other != i && i.IsAssignableFrom(other))).ToList();
        }
    }
}
