/*
 * Keeps an index of assembly identities found in registered directories, keyed by simple name, and
 * answers the current AppDomain's AssemblyResolve event from it. The static constructor creates
 * the index and hooks the handler the first time the type is used, so the first
 * AddAssemblyDirectory call also installs the resolver in whatever domain it runs in.
 * AddAssemblyDirectory only reads each file's identity; the resolver loads a file later, when the
 * runtime fails to bind a dependency by itself. The index only grows, and adding a directory twice
 * adds its entries twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Attribute = System.Attribute;

namespace EVTARA.FIT.Engineering.Automation
{
    public class AssemblyResolveHelper
    {
        /// <summary>
        /// key for dictionary: shortname of assembly (without extension .dll)
        /// value for dictionary: filepath of assembly file
        /// </summary>
        private static IDictionary<string, IList<AssemblyName>> _AssyNames;

        /// <summary>
        /// Runs once per AppDomain. When AssemblyAttributeReader calls AddAssemblyDirectory inside
        /// its temporary domain, the handler is hooked to that domain, not the caller's.
        /// </summary>
        static AssemblyResolveHelper()
        {
            _AssyNames = new Dictionary<string, IList<AssemblyName>>();
            AppDomain.CurrentDomain.AssemblyResolve += appDomain_AssemblyResolve;
        }

        public static void AddAssemblyDirectory(string assemblyDir)
        {
            // Null, empty or missing directories are skipped without error.
            if (string.IsNullOrEmpty(assemblyDir) || !Directory.Exists(assemblyDir))
                return;

            const string EXTENSION_EXE = ".exe";
            const string EXTENSION_DLL = ".dll";

            var fileList = Directory.GetFiles(assemblyDir);
            foreach (var assyFile in fileList)
            {
                try
                {
                    // The extension is lowercased, so "LIB.DLL" matches as well as "lib.dll".
                    var ext = Path.GetExtension(assyFile).ToLowerInvariant();
                    if (ext == EXTENSION_EXE || ext == EXTENSION_DLL)
                    {
                        // Reads the assembly's metadata without loading it. A non-assembly file
                        // throws here and is passed over by the catch below.
                        var assyName = AssemblyName.GetAssemblyName(assyFile);

                        // store assembly in dictionary...
                        IList<AssemblyName> assyNames;
                        // Files that share a simple name, for example two versions from different
                        // directories, collect in one list for the resolver to choose from.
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
                catch
                {
                    // we are only interested in valid assembly files, take care for subdirs etc.
                }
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

                    AssemblyName qualifiedAssyName = null;
                    // A single candidate is used whatever version was requested.
                    if (assyNames.Count == 1)
                    {
                        qualifiedAssyName = assyNames[0];
                    }
                    else if (assyNames.Count > 1)
                    {
                        // An exact version match wins; otherwise the highest version is taken.
                        // With candidates 1.0 and 2.0, a request for 1.0 gets 1.0 and a request
                        // for 3.0 gets 2.0.
                        qualifiedAssyName = assyNames.FirstOrDefault(a => a.Version == assyName.Version);

                        if (qualifiedAssyName == null)
                        {
                            qualifiedAssyName = assyNames.OrderByDescending(a => a.Version).First();
                        }
                    }

                    if (qualifiedAssyName != null)
                    {
                        // CodeBase is the file URI recorded by GetAssemblyName. A load failure is
                        // caught below, and the null result lets the binding fail normally.
                        result = Assembly.LoadFrom(qualifiedAssyName.CodeBase);
                    }
                }
            }
            catch
            {
                // ignore, result is then null
            }

            return result;
        }
    }
}
