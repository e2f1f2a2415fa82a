using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EVTARA.FIT.Engineering.Automation
{
    /// <summary>
    /// A wrapper class for reading assembly attributes.
    /// This is reqired because we need to do it outside
    /// the main appdomain and this class helps to avoid the
    /// need of serializing data that is non-primitive.
    /// </summary>
    public class AssemblyAttributeReader : MarshalByRefObject
    {
        /// <summary>
        /// Gets the names of the attrribute types.
        /// </summary>
        /// <param name="assemblyFile">The assembly to be examined.</param>
        /// <param name="dependencyDirs">The dependency directories.</param>
        public static string[] GetAttributeTypeNames(string assemblyFile, string[] dependencyDirs)
        {
            var setup = new AppDomainSetup();
            // Application base is this assembly's folder, so the new domain can load
            // AssemblyAttributeReader itself to create the instance.
            setup.ApplicationBase = System.IO.Path.GetDirectoryName(typeof(AssemblyAttributeReader).Assembly.Location);
            // Each call gets its own uniquely named domain. Unloading it afterwards releases every
            // assembly loaded while inspecting.
            var domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            string[] result = null;

            // This returns a proxy. The call below runs inside the new domain, and only the string
            // array crosses back.
            var obj = (AssemblyAttributeReader)domain.CreateInstanceAndUnwrap(
                typeof(AssemblyAttributeReader).Assembly.FullName,
                typeof(AssemblyAttributeReader).FullName);

            result = obj.GetAssemblyAttributeTypeNames(assemblyFile, dependencyDirs);

            // The names have already been copied back as plain strings, so unloading does not
            // affect the result.
            AppDomain.Unload(domain);

            return result;
        }

        // Note: This is executed in a different AppDomain.
        private string[] GetAssemblyAttributeTypeNames(string assemblyFile, string[] dependencyDirs)
        {
            // This stays null when loading or reading attributes fails, so callers get null rather
            // than an empty array.
            string[] result = null;

            // Directories for dependent assemblies of the plugin
            foreach (var d in dependencyDirs)
                AssemblyResolveHelper.AddAssemblyDirectory(d);

            try
            {
                // We are interested in it's attributes. The idea of MEF is to use Export/Import attributes 
                // to define interfaces but the discovered plugins are non-primitive types elements of which
                // we really can't construct while outside its AppDomain. So we just collect and return names
                // of attributes applied to it.
                result = Attribute.GetCustomAttributes(Assembly.LoadFrom(assemblyFile))
                    .Select(a => a.GetType().FullName).ToArray();
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
            }

            return result;
        }
    }
}
