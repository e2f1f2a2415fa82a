/*
 * Reads assembly-level attributes of a plugin file inside a temporary application domain, and
 * defines the attributes, event argument types and COM-visible helper shared by the automation
 * layer and the host. AssemblyAttributeReader's static methods create a fresh domain rooted at
 * this assembly's folder and create a reader proxy there. The proxy registers the dependency
 * folders and loads the file, then the domain is unloaded so the file stays out of the caller's
 * domain. FCProAutomationHelper is a MarshalByRefObject, which lets FiberChekPRO reach it over IPC
 * and, by reflection, ask the host process for its running application instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Windows;
using EVTARA.FIT.FiberChek.Automation.Remoting;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class AssemblyAttributeReader : MarshalByRefObject
    {
        /// <summary>
        /// Returns the full type names of all assembly-level attributes on assemblyFile, or null if
        /// loading or reading fails inside the temporary domain. dependencyDirs must not be null;
        /// each directory is registered for assembly resolution in that domain only.
        /// </summary>
        public static string[] GetAttributeTypeNames(string assemblyFile, string[] dependencyDirs)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(AssemblyAttributeReader).Assembly.Location);
            // A new GUID name keeps each temporary domain distinct; calls through the proxy run
            // inside that domain, and the string array comes back by value.
            AppDomain domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            AssemblyAttributeReader proxy = (AssemblyAttributeReader)domain.CreateInstanceAndUnwrap(typeof(AssemblyAttributeReader).Assembly.FullName, typeof(AssemblyAttributeReader).FullName);
            string[] array = proxy.GetAssemblyAttributeTypeNames(assemblyFile, dependencyDirs);
            // Unloading drops the loaded file together with any resolve directories registered in
            // that domain.
            AppDomain.Unload(domain);
            return array;
        }
        string[] GetAssemblyAttributeTypeNames(string assemblyFile, string[] dependencyDirs)
        {
            string[] attrTypeNames = null;
            foreach (string dir in dependencyDirs)
            {
                AssemblyResolveHelper.AddAssemblyDirectory(dir);
            }
            try
            {
                // LoadFrom resolves dependencies relative to the file; a failure is printed to the
                // console and leaves the result null.
                attrTypeNames = Attribute.GetCustomAttributes(Assembly.LoadFrom(assemblyFile)).Select(a => a.GetType().FullName).ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return attrTypeNames;
        }

        /// <summary>
        /// Same domain round trip as GetAttributeTypeNames, returning the key/value pairs of
        /// AssemblyMetadataAttribute entries; the dictionary is never null, only empty when reading
        /// fails.
        /// </summary>
        public static IDictionary<string, string> GetAssemblyMetadata(string assemblyFile, string[] dependencyDirs)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(AssemblyAttributeReader).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            AssemblyAttributeReader proxy = (AssemblyAttributeReader)domain.CreateInstanceAndUnwrap(typeof(AssemblyAttributeReader).Assembly.FullName, typeof(AssemblyAttributeReader).FullName);
            IDictionary<string, string> dict = proxy.GetAssemblyMetadataPrivate(assemblyFile, dependencyDirs);
            AppDomain.Unload(domain);
            return dict;
        }
        IDictionary<string, string> GetAssemblyMetadataPrivate(string assemblyFile, string[] dependencyDirs)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (string dir in dependencyDirs)
            {
                AssemblyResolveHelper.AddAssemblyDirectory(dir);
            }
            try
            {
                // Only the AssemblyMetadataAttribute declared in this file is matched. Keys that
                // are null, empty or whitespace are skipped, and for a repeated key the pair
                // enumerated last wins. An exception part way through keeps the pairs already
                // read.
                foreach (AssemblyMetadataAttribute attr in Attribute.GetCustomAttributes(Assembly.LoadFrom(assemblyFile), typeof(AssemblyMetadataAttribute)).OfType<AssemblyMetadataAttribute>())
                {
                    if (!string.IsNullOrWhiteSpace(attr.Key))
                    {
                        dict[attr.Key] = attr.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return dict;
        }
    }

    /// <summary>
    /// Marker allowed once per assembly; it carries no data, so only its presence can be read, for
    /// example through GetAttributeTypeNames.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class PluginAssemblyAttribute : System.Attribute
    {
        public PluginAssemblyAttribute()
        {
        }
    }

    /// <summary>
    /// May appear many times on one assembly, each carrying one key/value pair, which
    /// GetAssemblyMetadata reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class AssemblyMetadataAttribute : Attribute
    {
        public AssemblyMetadataAttribute(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
        public string Key { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>
    /// Sort index for a plugin class; subclasses inherit it unless they declare their own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class PluginSortIndexAttribute : Attribute
    {
        public PluginSortIndexAttribute(int sortIndex)
        {
            SortIndex = sortIndex;
        }
        public int SortIndex { get; private set; }
    }

    /// <summary>
    /// Marker for properties; overriding properties do not inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class ObservablePropertyAttribute : Attribute
    {
        public ObservablePropertyAttribute()
        {
        }
    }

    /// <summary>
    /// Serializable, so it is copied by value when passed across the remoting boundary.
    /// </summary>
    [Serializable]
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
        public string ErrorMessage { get; private set; }
    }

    [ComVisible(true)]
    [Obsolete("This class has been replaced by EVTARA.FIT.FiberChek.Automation.FiberChekPRO as the entry point for automation clients.")]
    [ProgId("FCProAutomationHelper")]
    [Guid("0A250706-9636-4BE2-AB59-F7D5C57770E8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IFCProAutomationHelper))]
    public class FCProAutomationHelper : MarshalByRefObject, IFCProAutomationHelper
    {
        /// <summary>
        /// Registers the executable's folder for assembly resolution before ReflectionHelper
        /// creates the IApplication implementation from that file, so its dependencies can be
        /// found.
        /// </summary>
        [ComVisible(false)]
        public IApplication CreateApplication(string exePath)
        {
            AssemblyResolveHelper.AddAssemblyDirectory(Path.GetDirectoryName(exePath));
            return ReflectionHelper.CreateInterfaceInstance<IApplication>(exePath);
        }

        public Legacy.IFCProLegacyCOM CreateLegacyInterface(string exePath)
        {
            // A frame count of one means only this method is on the managed stack, as when it is
            // entered directly from a COM client; only then is IsCOMHosted set for this process,
            // before the legacy interface is created.
            if (new System.Diagnostics.StackTrace().FrameCount == 1) // causing pro to get confused is showing all windows gotta hide some of them
            {
                Environment.SetEnvironmentVariable("IsCOMHosted", "true", EnvironmentVariableTarget.Process);
            }
            AssemblyResolveHelper.AddAssemblyDirectory(Path.GetDirectoryName(exePath));
            return ReflectionHelper.CreateInterfaceInstance<Legacy.IFCProLegacyCOM>(exePath);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComVisible(false)]
        public IApplication GetLocalRunningInstance()
        {
            // Searches only assemblies loaded in the current domain, by simple name; when reached
            // over IPC, that domain is the host process's. Returns null if the assembly, the type
            // or the non-public static GetOrCreateInstance method is missing; exceptions from the
            // invoked method propagate wrapped by reflection.
            Assembly fcProAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "FiberChekPRO");
            if (fcProAssembly != null)
            {
                var type = fcProAssembly.GetType("EVTARA.FIT.FiberChek.Automation.ApplicationImpl", false);
                if (type != null)
                {
                    var method = type.GetMethod("GetOrCreateInstance", BindingFlags.Static | BindingFlags.NonPublic);
                    if (method != null)
                    {
                        return method.Invoke(null, null) as IApplication;
                    }
                }
            }
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComVisible(false)]
        public bool IsRunningLocally()
        {
            // Same lookup as GetLocalRunningInstance, but it reads the non-public static Instance
            // property without creating anything; true only when that value is non-null.
            Assembly fcProAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "FiberChekPRO");
            if (fcProAssembly != null)
            {
                var type = fcProAssembly.GetType("EVTARA.FIT.FiberChek.Automation.ApplicationImpl", false);
                if (type != null)
                {
                    var property = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic);
                    if (property != null)
                    {
                        return (property.GetValue(null, null) != null);
                    }
                }
            }
            return false;
        }
    }

    [Serializable]
    public struct WindowBounds
    {
        /// <summary>
        /// Struct constructors must assign every field, so X and Y are set to null explicitly.
        /// </summary>
        public WindowBounds(int? width, int? height)
        {
            Width = width;
            Height = height;
            Y = X = null;
        }
        public WindowBounds(int? x, int? y, int? width, int? height)
        {
            Width = width;
            Height = height;
            X = x;
            Y = y;
        }

        // fields with the same names as System.Windows.Window
        // for documentation/debugging purposes
        public int? Width;
        public int? Height;
        public int? X;
        public int? Y;
    }

    [Serializable]
    public class WindowEventArgs : EventArgs
    {
        public WindowEventArgs(IWindow window)
        {
            Window = window;
        }
        public IWindow Window { get; private set; }
    }

    /// <summary>
    /// Derives from HandledEventArgs, so a handler can mark the exception as handled for the code
    /// that raised it to check.
    /// </summary>
    [Serializable]
    public class ExceptionEventArgs : HandledEventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
        public Exception Exception { get; private set; }
    }
}
