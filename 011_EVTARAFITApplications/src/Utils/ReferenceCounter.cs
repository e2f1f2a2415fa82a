/*
 * Diagnostic counter of live instances per exact runtime type, holding each object through a
 * WeakReference so that counting does not keep it alive. Every lookup goes through
 * PruneAndGetList, which forces a full garbage collection and drops dead references before the
 * list is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Utils
{
    public static class ReferenceCounter
    {
        private static Dictionary<Type, List<WeakReference>> _references = new Dictionary<Type, List<WeakReference>>();

        public static void AddReference(object o)
        {
            if (o == null || o.GetType().IsValueType)
                return;

            Type type = o.GetType();
            List<WeakReference> refs = PruneAndGetList(type);
            bool exists = false;

            // Both sides are typed object, so == compares references, and an instance is counted
            // once however often it is added.
            foreach (object item in refs.Select(wr => wr.Target))
            {
                if (o == item)
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                refs.Add(new WeakReference(o));
            }
        }

        public static int GetCount<T>()
        {
            if (typeof(T).IsValueType)
                return 0;
            // Only objects whose runtime type is exactly T are counted; instances of subclasses
            // are listed under their own type.
            return PruneAndGetList(typeof(T)).Count;
        }

        private static List<WeakReference> PruneAndGetList(Type t)
        {
            GC.Collect();
            List<WeakReference> refs = null;
            if (!_references.TryGetValue(t, out refs))
            {
                refs = new List<WeakReference>();
                _references.Add(t, refs);
            }
            for (int i = 0; i < refs.Count; i++)
            {
                if (!refs[i].IsAlive)
                {
                    // i-- makes the next pass re-check the same index, which now holds the
                    // following element; for [dead, alive], index 0 is checked twice.
                    refs.RemoveAt(i--);
                }
            }
            return refs;
        }

        public static void PrintAllCounts()
        {
            foreach (Type t in _references.Keys.OrderBy(t => t.Name))
            {
                int count = PruneAndGetList(t).Count;
                Console.WriteLine("{0}: {1}", MiscUtils.GenericFriendlyName(t), count);
            }
        }
    }
}
