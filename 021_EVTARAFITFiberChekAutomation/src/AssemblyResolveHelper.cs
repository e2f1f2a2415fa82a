/*
 * Helps the runtime find assemblies that normal probing misses. AddAssemblyDirectory indexes the
 * .exe and .dll files of chosen folders by simple name, and a handler for the AppDomain's
 * AssemblyResolve event loads from that index when a load fails. The handler is attached in the
 * static constructor, so it is active from the first use of the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class AssemblyResolveHelper
    {
        static IDictionary<string, IList<AssemblyName>> _AssyNames;

        static AssemblyResolveHelper()
        {
            _AssyNames = new Dictionary<string, IList<AssemblyName>>();
            AppDomain.CurrentDomain.AssemblyResolve += appDomain_AssemblyResolve;
        }

        public static void AddAssemblyDirectory(string assemblyDir)
        {
            // Only the folder's top level is scanned; a null, empty or missing path does nothing.
            if (string.IsNullOrEmpty(assemblyDir) || !Directory.Exists(assemblyDir)) return;

            foreach (var filePath in Directory.GetFiles(assemblyDir))
            {
                try
                {
                    var ext = Path.GetExtension(filePath).ToLowerInvariant();
                    if (ext == ".exe" || ext == ".dll")
                    {
                        AssemblyName assyName = null;
                        // Files that are not managed assemblies make GetAssemblyName throw; the
                        // empty catch skips them so one bad file does not stop the scan.
                        assyName = AssemblyName.GetAssemblyName(filePath);
                        IList<AssemblyName> assyNames;
                        if (_AssyNames.ContainsKey(assyName.Name))
                        {
                            assyNames = _AssyNames[assyName.Name];
                        }
                        else
                        {
                            assyNames = new List<AssemblyName>();
                            _AssyNames.Add(assyName.Name, assyNames);
                        }
                        assyNames.Add(assyName);
                    }
                }
                catch { }
            }
        }

        private static Assembly appDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly result = null;
            try
            {
                var assyName = new AssemblyName(args.Name);
                if (_AssyNames.ContainsKey(assyName.Name))
                {
                    var assyNames = _AssyNames[assyName.Name];
                    AssemblyName matchingName = null;
                    // A single candidate is loaded whatever its version. With several, an exact
                    // version match wins, otherwise the highest version: a request for 2.0 with
                    // 1.0 and 3.0 indexed loads 3.0.
                    if (assyNames.Count == 1)
                    {
                        matchingName = assyNames[0];
                    }
                    else if (assyNames.Count > 1)
                    {
                        matchingName = assyNames.FirstOrDefault(a => a.Version == assyName.Version);
                        if (matchingName == null)
                        {
                            matchingName = assyNames.OrderByDescending(a => a.Version).First();
                        }
                    }
                    if (matchingName != null)
                    {
                        result = Assembly.LoadFrom(matchingName.CodeBase);
                    }
                }
            }
            catch { }
            return result;
        }
    }
}
