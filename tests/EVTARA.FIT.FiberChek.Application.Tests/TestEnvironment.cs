using System;
using System.IO;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// FCProEnvironment variables can be set only once per process, so every test that needs the
    /// install and application data folders shares this one temp root.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "fcapp-env-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            FCProEnvironment.Load();
            FCProEnvironment.InstallDirectory = Path.Combine(Root, "install");
            FCProEnvironment.AppDataDirectory = Path.Combine(Root, "appdata");
            // xUnit runs the tests in their own AppDomain, which is unloaded at the end of the run.
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                if (Directory.Exists(Root))
                    Directory.Delete(Root, true);
            };
        }

        public static void Ensure()
        {
        }

        private static IUnityContainer _container;
        private static readonly object _containerLock = new object();

        /// <summary>
        /// The application's container, filled once per process by FCProAppBootstrapper as the
        /// program's start does (CATContainerExtension keeps every container in static maps, so the
        /// program runs one bootstrapper). ENI devices come from the mock instruments.
        /// </summary>
        public static IUnityContainer Container
        {
            get
            {
                lock (_containerLock)
                if (_container == null)
                {
                    FCProEnvironment.SetBool("UseMockENIDevice", true);
                    var bootstrapper = new FCProAppBootstrapper();
                    bootstrapper.Run(null);
                    _container = bootstrapper.Container;
                }
                return _container;
            }
        }
    }
}
