using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.ENI;
using EVTARA.FIT.ENI.MockObjects;
using EVTARA.FIT.FiberChek.Application.ENI;
using Microsoft.Practices.Unity;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The ENI device manager on the mock instruments that the bootstrapper registers under the
    /// UseMockENIDevice setting (015's MockENI files, copied beside the program, whose folder is the
    /// working directory).
    /// </summary>
    public class ENIDeviceManagerTests
    {
        [Fact]
        public void MockInstrumentsAreManagedUnderDistinctNames()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var disco = (MockENIDeviceHostDiscovery)TestEnvironment.Container.Resolve<IENIDeviceHostDiscovery2>();

            // The project import workflow that the manager resolves for each new device needs the
            // WPF shell window, so the manager gets a container without it.
            var manager = new ENIDeviceManager2(disco, new UnityContainer(), TestEnvironment.Container.Resolve<IEventScope>());
            Assert.Equal("ENI-MOCK", manager.AvailableDevices.Single().DisplayName);

            var twin = new MockENIDeviceHost();
            twin.LoadDeviceConfig(Path.Combine("MockENI", "MockENIDevice.json"));
            disco.AddDevice("MOCKENI2", twin);
            Assert.Equal(new[] { "ENI-MOCK", "ENI-MOCK (2)" }, manager.AvailableDevices.Select(d => d.DisplayName));
            Assert.Equal(2, manager.GetSetupCommands().Count());

            disco.RemoveDevice("MOCKENI1");
            var left = manager.AvailableDevices.Single();
            Assert.Equal("MOCKENI2", left.Device.ConnectionPathID);
            Assert.Equal("ENI-MOCK", left.DisplayName);
        }

        [Fact]
        public void SetSelectedDeviceSelectsTheDevice()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var disco = (MockENIDeviceHostDiscovery)TestEnvironment.Container.Resolve<IENIDeviceHostDiscovery2>();
            var manager = new ENIDeviceManager2(disco, new UnityContainer(), TestEnvironment.Container.Resolve<IEventScope>());
            Assert.Null(manager.SelectedDevice);

            var device = manager.AvailableDevices.First();
            manager.SetSelectedDevice.ExecuteNow(device);
            Assert.Same(device, manager.SelectedDevice);
        }
    }
}
