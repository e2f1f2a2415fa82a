/*
 * Runs the application model's own startup in the test process with a fake P5000i dialing in, then
 * checks the discovered microscope, a firmware flash from the install catalog and a device command
 * sent over the automation IPC channel. FakeP5000i is a class fixture built once for
 * MicroscopeDiscoveryTests: it writes a P5000i package, registers the settings tree, a
 * notification service and window-less startup parameters, starts the model, then connects the
 * fake device and waits for a single microscope. ApplicationStart sorts the "Application start"
 * collection after all others, and that collection runs without parallel tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber.Firmware;
using Microsoft.Practices.Unity;
using XmlObjectMapping.TreeSettings;
using Xunit;
using Xunit.Abstractions;
using Fake = FakeSCFDevice.FakeSCFDevice;

[assembly: TestCollectionOrderer("EVTARA.FIT.FiberChek.Application.Tests.ApplicationStart", "EVTARA.FIT.FiberChek.Application.Tests")]

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The main program's own device wiring (ApplicationModel.Startup, with default settings and a
    /// P5000i package in the install catalog) and the fake P5000i dialing in to its P5000i listener,
    /// which the setting SCFHostIPAddress puts on this machine.
    /// </summary>
    public sealed class FakeP5000i : IDisposable
    {
        public readonly IUnityContainer Container = TestEnvironment.Container;
        public readonly Fake Device = new Fake();
        public readonly SCFMicroscope Microscope;

        /// <summary>
        /// Notification service whose change hooks do nothing, as no window shows busy or error
        /// state here.
        /// </summary>
        private class Notes : NotificationServiceBase
        {
            protected override void OnTopBusyMessageChanged() { }
            protected override void OnTopBusyTypeCodeChanged() { }
            protected override void OnIsBusyChanged() { }
            protected override void OnTopErrorMessageChanged() { }
            protected override void OnTopErrorTypeCodeChanged() { }
        }

        public FakeP5000i()
        {
            // Set before the settings are registered and Startup runs, so the P5000i listener is
            // placed on the loopback address the fake device dials.
            Environment.SetEnvironmentVariable("SCFHostIPAddress", "127.0.0.1");
            string catalog = Path.Combine(FCProEnvironment.InstallDirectory, "ResourceCatalog");
            Directory.CreateDirectory(catalog);
            // A zip named after the family with the .fwp extension; File.Create replaces any
            // earlier file, and disposing the archive closes it.
            using (var zip = new ZipArchive(File.Create(Path.Combine(catalog, FirmwareFamily.IP5000i + ".fwp")), ZipArchiveMode.Create))
            {
                foreach (var entry in new[] { "PackageInfo.json", "P5000I.hex" })
                    using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                        writer.Write(entry == "P5000I.hex" ? ":0400000001020304F2\r\n:00000001FF\r\n" : "{ \"Family\": \"P5000IBunny\", \"Revision\": 3, \"Version\": \"2.2.0\", \"IsFactoryResetPackage\": false }");
            }
            // As the program's start does: the settings tree by its interfaces, and a window-less start.
            Register(new NEW.Settings.FCProAppSettings());
            Container.RegisterInstance<INotificationService>(new Notes());
            var startup = new PropertyBag();
            startup.Set("NoWindow", true);
            Container.RegisterInstance("StartupParams", startup);
            Container.Resolve<IApplicationModel>().Startup();

            var microscopes = Container.Resolve<IMicroscopeDeviceDiscovery>();
            Device.Connect("127.0.0.1", 5003);
            // Run goes on a background thread, which does not keep the process alive after the
            // tests.
            new Thread(Device.Run) { IsBackground = true }.Start();
            // SpinUntil polls for up to 5000 ms and returns false on timeout, which fails the
            // assert with the given message.
            Assert.True(SpinWait.SpinUntil(() => microscopes.GetAvailableItems().Any(), 5000), "no microscope");
            // A second interface for the same device would follow the first at once.
            Thread.Sleep(1000);
            Assert.Single(Container.Resolve<IDiscovery<IMicroscopeDevInterface>>().GetAvailableItems());
            // Assert.Single returns the one item; the cast throws if discovery produced another
            // microscope type.
            Microscope = (SCFMicroscope)Assert.Single(microscopes.GetAvailableItems());
        }

        /// <summary>
        /// Registers each node as a singleton under its one interface from the NEW.Settings
        /// namespace. A node without such an interface is skipped with all its children, as the
        /// method returns before the loop; SingleOrDefault throws on two.
        /// </summary>
        private void Register(ITreeSettingsNode node)
        {
            var type = node.GetType().GetInterfaces().SingleOrDefault(i => i.Namespace == "EVTARA.FIT.FiberChek.NEW.Settings");
            if (type == null)
                return;
            Container.RegisterInstance(type, null, node, new ContainerControlledLifetimeManager());
            foreach (var child in node.Children.Values)
                Register(child);
        }

        public void Dispose()
        {
            // Disposes only the fake device; the container registrations and the started model are
            // left as they are.
            Device.Dispose();
        }
    }

    /// <summary>Starts the application model, so it runs alone after the other tests.</summary>
    [CollectionDefinition("Application start", DisableParallelization = true)]
    public class ApplicationStart : ITestCollectionOrderer
    {
        /// <summary>
        /// Under Mono, the HTTP requests of later tests in the same process sometimes go unanswered once
        /// the application model runs, so this collection comes last.
        /// </summary>
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // OrderBy on a bool puts false before true, so collections whose name contains
            // "Application start" go last; the sort is stable, so the others keep their order.
            return testCollections.OrderBy(c => c.DisplayName.Contains("Application start"));
        }
    }

    [Collection("Application start")]
    public class MicroscopeDiscoveryTests : IClassFixture<FakeP5000i>
    {
        private readonly FakeP5000i _rig;

        public MicroscopeDiscoveryTests(FakeP5000i rig)
        {
            _rig = rig;
        }

        [Fact]
        public void OneDeviceGivesOneMicroscopeOfItsType()
        {
            Assert.Equal("00FA0001", _rig.Microscope.ConnectionPathID);
            Assert.Equal(MicroscopeType.FBPi, _rig.Microscope.MicroscopeType);
            Assert.Equal("FBP-P5000i", _rig.Microscope.ShortName);
            Assert.Equal("Digital FBP Model 2000", _rig.Microscope.FullName);
        }

        [Fact]
        public void CatalogP5000iPackageIsFlashedToTheDevice()
        {
            // What MicFirmwareUpdateSetup does once the update is started.
            var package = _rig.Container.Resolve<IFirmwareCatalogManager>().MasterCatalog.GetPackage(FirmwareFamily.IP5000i) as IP5000iFirmwarePackage;
            // The as-cast yields null both when the catalog has no package for the family and when
            // it has another type, so this one check covers both.
            Assert.NotNull(package);
            Assert.True(_rig.Microscope.UpdateFirmware(package));
            Assert.True(_rig.Device.IsUnlocked);
            // The list is read under its own lock, as the device works on its own thread.
            lock (_rig.Device.Commands)
                Assert.Contains("FBI", _rig.Device.Commands);
        }

        /// <summary>The window's microscope selector (WPF, 019) reduced to the list of microscopes.</summary>
        private class Selector : IMicroscopeSelector
        {
            public Selector(IMicroscope microscope)
            {
                AvailableMicroscopes = new ReadOnlyObservableCollection<IMicroscope>(new ObservableCollection<IMicroscope> { microscope });
            }

            public ReadOnlyObservableCollection<IMicroscope> AvailableMicroscopes { get; private set; }
            public ReadOnlyObservableCollection<IMicroscope> AvailableItems { get { return AvailableMicroscopes; } }
            public IMicroscope SelectedMicroscope { get { return AvailableMicroscopes[0]; } }
            public IMicroscope SelectedItem { get { return SelectedMicroscope; } }
            /// <summary>
            /// These commands return null and the events drop their handlers: only the list and the
            /// selection are filled in.
            /// </summary>
            public ICATCommand<IMicroscope> SetSelectedMicroscope { get { return null; } }
            public ICATCommand<IMicroscope> SetSelectedItem { get { return null; } }
            public ICATCommand<IMicroscope> SetupMicroscope { get { return null; } }
            public IParameterizedCATCommand<bool> SelectNextAvailableMicroscope { get { return null; } }
            public event EventHandler SelectedMicroscopeInitialized { add { } remove { } }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }

        [Fact]
        public void AutomationSendAndReceiveReturnsOverIpc()
        {
            // The program's automation server (019 FCProUIBootstrapper.ConfigureRemoteAutomation).
            int port = 43000 + Process.GetCurrentProcess().Id % 10000;
            // The port, from the process id, lies in 43000 to 52999: id 12345 gives 43000 + 2345 =
            // 45345.
            var properties = new Hashtable { { "name", "FCPro" }, { "portName", "localhost:" + port } };
            // TypeFilterLevel.Full lets the server's binary formatter deserialize the full range
            // of types in the remote calls.
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new IpcChannel(properties, null, provider), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(InternalApi), "InternalApi", WellKnownObjectMode.Singleton);
            // A selector holding the fixture's microscope is registered in the container in place
            // of the window's.
            _rig.Container.RegisterInstance<IMicroscopeSelector>(new Selector(_rig.Microscope));
            // The test threads have no UI thread (the program's is WPF's) to marshal the calls onto.
            _rig.Container.RegisterInstance<IThreadMarshaller>(new ThreadMarshallerNullObject());

            // GetObject only builds a proxy for the URI; the channel is first used by the call
            // below.
            var api = (IInternalApi)Activator.GetObject(typeof(InternalApi), "ipc://localhost:" + port + "/InternalApi");
            // The reply to SNO must match the connection path ID checked in the discovery test, so
            // the command reached the fake device and came back.
            Assert.Equal("00FA0001", api.DeviceSendAndReceive("SNO", 2000).Response);
        }
    }
}
