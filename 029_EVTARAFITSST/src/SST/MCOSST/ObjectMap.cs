/*
 * Adapts a property map to the IObjectMap interface that mappable objects use, and drives the
 * recursion between an object graph and nested maps. Writing tries IObjectMappable.MapTo first and
 * otherwise uses a type mapper. Reading calls the type's constructor that takes an IObjectMap, or
 * else the mapper's MapFrom. Each nested object or collection item gets a new ObjectMap over a
 * child map with the same mapper set, so mappers given at the root apply at any depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// An object map over a property map. Objects are written through IObjectMappable.MapTo or a
    /// type mapper for their type, and read back through their IObjectMap constructor or the
    /// mapper.
    /// </summary>
    public class ObjectMap : IObjectMap
    {
        private readonly IPropertyMap _map;
        private readonly IEnumerable<ITypeMapper> _mappers;

        public ObjectMap(IPropertyMap map) : this(map, null) { }

        public ObjectMap(IPropertyMap map, IEnumerable<ITypeMapper> mappers)
        {
            if (map == null) throw new ArgumentNullException("map");
            _map = map;
            // A null mapper set becomes empty, so FindMapper throws InvalidOperationException for
            // any type that is not IObjectMappable rather than failing on null.
            _mappers = mappers ?? Enumerable.Empty<ITypeMapper>();
        }

        /// <summary>Writes the object's state into this map.</summary>
        public void SetRootObject(object root)
        {
            Write(root, this);
        }

        /// <summary>Builds a T from the state in this map.</summary>
        internal T GetRootObject<T>()
        {
            return (T)Read(typeof(T), this);
        }

        public bool HasProperty(string name) { return _map.HasProperty(name); }

        public bool GetBool(string name) { return _map.GetBool(name); }
        public int GetInt(string name) { return _map.GetInt(name); }
        public double GetDouble(string name) { return _map.GetDouble(name); }
        public string GetString(string name) { return _map.GetString(name); }

        public void SetBool(string name, bool value) { _map.SetBool(name, value); }
        public void SetInt(string name, int value) { _map.SetInt(name, value); }
        public void SetDouble(string name, double value) { _map.SetDouble(name, value); }
        public void SetString(string name, string value) { _map.SetString(name, value); }

        public T GetObject<T>(string name)
        {
            IPropertyMap child = _map.GetPropertyMap(name);
            // A missing name, or one holding null, gives default(T). A name holding a value that
            // is not a map throws from GetPropertyMap.
            return child == null ? default(T) : (T)Read(typeof(T), new ObjectMap(child, _mappers));
        }

        public void SetObject<T>(string name, T value)
        {
            // A null value writes nothing, so the name stays absent or keeps any earlier value.
            if (value != null)
                Write(value, new ObjectMap(_map.SetNewPropertyMap(name), _mappers));
        }

        public IEnumerable<T> GetCollection<T>(string name)
        {
            IPropertyList list = _map.GetPropertyList(name);
            var items = new List<T>();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    IPropertyMap child = list.GetPropertyMap(i);
                    // Null list entries come back as default(T), matching the nulls that
                    // SetCollection adds. An entry that is not a map throws.
                    items.Add(child == null ? default(T) : (T)Read(typeof(T), new ObjectMap(child, _mappers)));
                }
            }
            return items;
        }

        public void SetCollection<T>(string name, IEnumerable<T> items)
        {
            // The new list replaces any earlier value under the name. A null items argument throws
            // once the foreach starts.
            IPropertyList list = _map.SetNewPropertyList(name);
            foreach (T item in items)
            {
                if (item == null)
                    list.Add(null);
                else
                    Write(item, new ObjectMap(list.AddNewPropertyMap(), _mappers));
            }
        }

        private void Write(object value, ObjectMap target)
        {
            var mappable = value as IObjectMappable;
            if (mappable != null)
            {
                mappable.MapTo(target);
                return;
            }
            // GetType gives the runtime type, and FindMapper matches types exactly, so a mapper
            // registered for a base type is not found for a subclass.
            FindMapper(value.GetType()).MapTo(value, target);
        }

        private object Read(Type type, ObjectMap source)
        {
            if (typeof(IObjectMappable).IsAssignableFrom(type))
            {
                // Both public and non-public constructors are accepted, so a mappable class can
                // keep its IObjectMap constructor private.
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(IObjectMap) }, null);
                if (ctor == null)
                    throw new InvalidOperationException(type.FullName + " has no constructor taking an IObjectMap.");
                try
                {
                    return ctor.Invoke(new object[] { source });
                }
                catch (TargetInvocationException e)
                {
                    // Rethrowing the inner exception shows callers the constructor's own error
                    // instead of the reflection wrapper, but its stack trace restarts here.
                    throw e.InnerException;
                }
            }
            return FindMapper(type).MapFrom(source);
        }

        private ITypeMapper FindMapper(Type type)
        {
            ITypeMapper mapper = _mappers.FirstOrDefault(m => m.MappedType == type);
            if (mapper == null)
                throw new InvalidOperationException("No object mapping for type " + type.FullName + ".");
            return mapper;
        }
    }
}
