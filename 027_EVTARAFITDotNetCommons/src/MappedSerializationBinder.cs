using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Deserialization binder that maps stored types (assembly simple name + type name pattern) to current types,
    /// for data written by older builds. Types without a mapping bind by their stored names.
    /// </summary>
    public class MappedSerializationBinder : SerializationBinder
    {
        private readonly List<Tuple<string, Regex, Type>> _maps = new List<Tuple<string, Regex, Type>>();

        /// <param name="assemblyName">Simple name of the stored assembly.</param>
        /// <param name="typeNamePattern">Regular expression matched against the stored type name.</param>
        /// <param name="type">The type to bind to.</param>
        public void MapToType(string assemblyName, string typeNamePattern, Type type)
        {
            _maps.Add(Tuple.Create(assemblyName, new Regex(typeNamePattern), type));
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            string simpleName = assemblyName == null ? string.Empty : assemblyName.Split(',')[0].Trim();
            foreach (var map in _maps)
            {
                if (string.Equals(map.Item1, simpleName, StringComparison.OrdinalIgnoreCase) && map.Item2.IsMatch(typeName)) return map.Item3;
            }
            return Type.GetType(typeName + ", " + assemblyName);
        }
    }
}
