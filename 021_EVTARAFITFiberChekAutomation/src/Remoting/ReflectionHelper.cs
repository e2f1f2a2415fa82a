/*
 * Creates objects from types found in an assembly file loaded by path, returning null instead of
 * throwing when any step fails. Types are read even from a partly loadable assembly, and the
 * chosen type is built with its parameterless constructor.
 */
using System;
using System.Linq;
using System.Reflection;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    internal static class ReflectionHelper
    {
        public static T CreateClassInstance<T>(string assyFilePath) where T : class
        {
            T result = null;
            try
            {
                var assy = Assembly.LoadFrom(assyFilePath);
                Type[] types = null;
                try
                {
                    types = assy.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // The types that did load are kept; those that failed appear as null entries.
                    types = e.Types;
                }
                // Picks the type identical to T. If there is none, or it has no parameterless
                // constructor, the resulting exception ends in a null result.
                result = (types.FirstOrDefault(t => t == typeof(T)).GetConstructor(new Type[] { }).Invoke(new object[] { })
                    as T);
            }
            catch
            {
            }
            return result;
        }

        public static T CreateInterfaceInstance<T>(string assyFilePath)
            where T : class
        {
            return CreateInterfaceInstance<T>(assyFilePath, null);
        }

        public static T CreateInterfaceInstance<T>(string assyFilePath, Func<Type, bool> typeSelector)
            where T : class
        {
            if (typeSelector == null) typeSelector = t => true;
            T result = null;
            try
            {
                var assy = Assembly.LoadFrom(assyFilePath);
                Type[] types = null;
                try
                {
                    types = assy.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                // Takes the first type that implements T, directly or through inheritance, and
                // passes typeSelector, whose null default accepts any type.
                result = (types.Where(t => t != null && t.GetInterfaces().Contains(typeof(T))).FirstOrDefault(typeSelector)
                  .GetConstructor(new Type[] { }).Invoke(new object[] { })
                  as T);
            }
            catch
            {
            }
            return result;
        }
    }
}
